/*
 * Message kinds, pinned to codes 0 to 2 so that their numeric values stay fixed.
 */
namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    public enum MessageType
    {
        GET_SCOPE_PARAMS = 0,
        CONFIG_PARAMS = 1,
        SEND_BUFFER = 2
    }
}

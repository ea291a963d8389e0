/*
 * Kinds of transport event: socket opened or closed, data, error and info.
 */
namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    public enum TransportMessageType
    {
        WebSocketOpened,
        WebSocketClosed,
        Data,
        ErrorMessage,
        Info
    }
}

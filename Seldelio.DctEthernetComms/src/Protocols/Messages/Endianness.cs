/*
 * Selects the byte order of message data, either big-endian or little-endian.
 */
namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    public enum Endianness
    {
        BigEndian,
        LittleEndian
    }
}

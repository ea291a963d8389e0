/*
 * Base contract for any message that exposes its raw bytes.
 */
namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IMessage
    {
        byte[] MessageBytes { get; }
    }
}

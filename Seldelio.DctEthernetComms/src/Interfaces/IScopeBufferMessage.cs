/*
 * Scope buffer message carrying a channel count and float sample data.
 */
namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IScopeBufferMessage : IMessage
    {
        int ChannelCount { get; }
        float[] Data { get; }
    }
}

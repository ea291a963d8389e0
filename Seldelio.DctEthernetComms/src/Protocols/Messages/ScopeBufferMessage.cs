/*
 * A buffer of scope samples as the drive sends it (over HTTP as the bytes of its scope buffer,
 * over WebSocket after the SEND_BUFFER code, see WebSocketMessage):
 *
 *   records one after another, each of ChannelCount + 1 floats (4 bytes, little-endian):
 *     time   µs on the drive's clock, which runs on from one capture to the next
 *     ch1..chN   the value of the parameter each channel address points at, at that time
 *
 * A trailing part shorter than a float is ignored.
 */
using System;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    /// <summary>
    /// Scope records decoded from the drive's bytes; Data holds [time, ch1..chN] per record.
    /// </summary>
    public class ScopeBufferMessage : IScopeBufferMessage
    {
        /// <summary>
        /// Decodes count bytes of records from bytes, starting at offset.
        /// </summary>
        public ScopeBufferMessage(int channelCount, byte[] bytes, int offset, int count)
        {
            this.ChannelCount = channelCount;
            this.MessageBytes = new byte[count];
            Array.Copy(bytes, offset, this.MessageBytes, 0, count);
            this.Data = new float[count / 4];
            for (int i = 0; i < this.Data.Length; i++)
            {
                this.Data[i] = BitConverter.ToSingle(this.MessageBytes, i * 4);
            }
        }

        public int ChannelCount { get; private set; }

        public float[] Data { get; private set; }

        public byte[] MessageBytes { get; private set; }
    }
}

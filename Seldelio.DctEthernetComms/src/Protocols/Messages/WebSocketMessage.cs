/*
 * A binary WebSocket message of the scope protocol (ScopeProtocolWebSocket):
 *
 *   offset size field
 *     0     1   MessageType code
 *     1     n   payload
 *
 *   CONFIG_PARAMS (1), host to drive, no payload: the host has set the scope running through
 *     its parameters; the drive sends its buffers on this socket from now on.
 *   SEND_BUFFER (2), drive to host: payload is scope records (ScopeBufferMessage): in SCROLLING
 *     mode one message per filled half of the scope buffer, in the other modes one message
 *     with the whole buffer when the capture is complete.
 *   GET_SCOPE_PARAMS (0) is not sent by this host.
 */
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    /// <summary>
    /// A scope protocol message for the WebSocket transport: the type code then the payload.
    /// </summary>
    public class WebSocketMessage : IMessage
    {
        public WebSocketMessage(MessageType messageType)
        {
            this.MessageBytes = new byte[] { (byte)messageType };
        }

        public byte[] MessageBytes { get; private set; }
    }
}

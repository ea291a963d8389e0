/*
 * Scope buffers over WebSocket (AC30 and T21X drives): after the scope parameters are set (see
 * ScopeProtocolBase) the host connects to
 *
 *   ws://<drive ip>:8000/scope
 *
 * sends CONFIG_PARAMS and receives SEND_BUFFER messages (WebSocketMessage).
 */
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.Protocols.Http
{
    /// <summary>
    /// Scope protocol for drives that push their buffers over a WebSocket.
    /// </summary>
    public class ScopeProtocolWebSocket : ScopeProtocolBase
    {
        public ScopeProtocolWebSocket(ITransport transport, IDriveParameterServiceProxy parameterSvc)
            : base(transport, parameterSvc)
        {
        }

        public override string Protocol => "ws";

        protected override string UrlFormat => "ws://{0}:8000/scope";

        /// <summary>
        /// Each SEND_BUFFER message is raised as a scope buffer; a capture that is not SCROLLING
        /// stops after its buffer, and any capture stops when the socket closes or fails.
        /// </summary>
        protected override void Transport_OnMessage(object sender, TransportMessage e)
        {
            switch (e.MessageType)
            {
                case TransportMessageType.WebSocketOpened:
                    this.transport.SendAsyncMessage(new WebSocketMessage(MessageType.CONFIG_PARAMS));
                    break;

                case TransportMessageType.Data:
                    if (e.Data.Length > 0 && e.Data[0] == (byte)MessageType.SEND_BUFFER)
                    {
                        this.RaiseMessage(new ScopeBufferMessage(this.channelCount, e.Data, 1, e.Data.Length - 1));
                        if (this.triggerMode != TriggerModeEnum.SCROLLING)
                        {
                            this.Stop();
                        }
                    }
                    break;

                case TransportMessageType.WebSocketClosed:
                case TransportMessageType.ErrorMessage:
                    this.Stop();
                    break;
            }
        }
    }
}

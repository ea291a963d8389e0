using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.Protocols.Transport
{
    /// <summary>
    /// A WebSocket client on the protocol's Url: each IMessage goes out as one binary message, and
    /// each message received comes back through OnMessage as Data, between WebSocketOpened and
    /// WebSocketClosed; a failed connect is an ErrorMessage.
    /// </summary>
    public class WebSocketTransport : ITransport
    {
        private const int CLOSE_TIMEOUT_MS = 1000;

        private ClientWebSocket webSocket;

        public event EventHandler<TransportMessage> OnMessage;

        public void Open(IProtocol protocol)
        {
            this.webSocket = new ClientWebSocket();
            try
            {
                this.webSocket.ConnectAsync(new Uri(protocol.Url), CancellationToken.None).Wait();
            }
            catch (Exception ex)
            {
                this.OnMessage?.Invoke(this, new TransportMessage(TransportMessageType.ErrorMessage, null, ex.GetBaseException().Message));
                return;
            }
            this.OnMessage?.Invoke(this, new TransportMessage(TransportMessageType.WebSocketOpened, null));
            new Thread(this.Receive) { IsBackground = true }.Start(this.webSocket);
        }

        /// <summary>
        /// Sends the close message without waiting long for the drive's answer, so it can be
        /// called from an OnMessage handler.
        /// </summary>
        public void Close()
        {
            ClientWebSocket socket = this.webSocket;
            this.webSocket = null;
            if (socket != null)
            {
                try
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(CLOSE_TIMEOUT_MS);
                }
                catch (Exception)
                {
                }
                socket.Dispose();
                this.OnMessage?.Invoke(this, new TransportMessage(TransportMessageType.WebSocketClosed, null));
            }
        }

        public void SendAsyncMessage(IMessage message)
        {
            this.webSocket.SendAsync(new ArraySegment<byte>(message.MessageBytes), WebSocketMessageType.Binary, true, CancellationToken.None);
        }

        /// <summary>
        /// Joins the frames of each message until the socket closes or Close replaces it; a socket
        /// that the drive closed, or that failed, ends with WebSocketClosed, whose Text gives the
        /// reason of a failure.
        /// </summary>
        private void Receive(object state)
        {
            ClientWebSocket socket = (ClientWebSocket)state;
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            string reason = null;
            try
            {
                while (socket == this.webSocket)
                {
                    WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage && socket == this.webSocket)
                    {
                        this.OnMessage?.Invoke(this, new TransportMessage(TransportMessageType.Data, message.ToArray()));
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception ex)
            {
                reason = ex.GetBaseException().Message;
            }
            if (socket == this.webSocket)
            {
                this.webSocket = null;
                socket.Dispose();
                this.OnMessage?.Invoke(this, new TransportMessage(TransportMessageType.WebSocketClosed, null, reason));
            }
        }
    }
}

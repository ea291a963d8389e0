/*
 * Runs each message as an asynchronous HTTP GET on its own WebClient and reports the result
 * through OnMessage. Open stores the protocol's base URL and Close clears it, and SendAsyncMessage
 * builds each address from that stored value.
 */
using System;
using System.Net;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Common;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.Protocols.Transport
{
    /// <summary>
    /// Sends each IHttpMessage as a GET of its RequestUrl under the protocol's Url; the response
    /// body comes back through OnMessage as Data, a failure as ErrorMessage.
    /// </summary>
    public class HttpTransport : ITransport
    {
        private string url;

        public event EventHandler<TransportMessage> OnMessage;

        public void Open(IProtocol protocol)
        {
            this.url = protocol.Url;
        }

        public void Close()
        {
            this.url = null;
        }

        public void SendAsyncMessage(IMessage message)
        {
            // Any other message type throws InvalidCastException here.
            IHttpMessage httpMessage = (IHttpMessage)message;
            WebClient webClient = HttpFactory.CreateWebClient();
            webClient.DownloadDataCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    this.OnMessage?.Invoke(this, new TransportMessage(TransportMessageType.ErrorMessage, null, e.Error.Message));
                }
                else
                {
                    // Stored on the message before the event is raised, so handlers can already
                    // read its Response.
                    httpMessage.SetResponseBytes(e.Result);
                    this.OnMessage?.Invoke(this, new TransportMessage(TransportMessageType.Data, e.Result));
                }
                // Runs after either outcome, so each request's client is disposed once it
                // completes.
                webClient.Dispose();
            };
            // For example, a RequestUrl of "/scope_buffer.bin?addr=20000000&len=1E0" is simply
            // appended to the stored base URL.
            webClient.DownloadDataAsync(new Uri(this.url + httpMessage.RequestUrl));
        }
    }
}

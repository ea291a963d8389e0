/*
 * An HTTP GET to the drive: RequestUrl is the path and query that follow the protocol's Url
 * (e.g. "/scope_buffer.bin?addr=20000000&len=1E0"); MessageBytes is that text in ASCII. The
 * response is the body as received.
 */
using System.Text;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    /// <summary>
    /// A GET request and, once HttpTransport has received it, its response.
    /// </summary>
    public class HttpMessage : IHttpMessage
    {
        private byte[] responseBytes = new byte[0];

        public HttpMessage(string requestUrl)
        {
            this.RequestUrl = requestUrl;
        }

        public string RequestUrl { get; private set; }

        public byte[] MessageBytes => Encoding.ASCII.GetBytes(this.RequestUrl);

        /// <summary>
        /// The response body read as ISO-8859-1, so each byte is one character.
        /// </summary>
        public string Response => Encoding.GetEncoding("ISO-8859-1").GetString(this.responseBytes);

        public void SetResponseBytes(byte[] response)
        {
            this.responseBytes = response;
        }
    }
}

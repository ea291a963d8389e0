using System;
using System.Net;
using System.Text;

namespace Seldelio.DctEthernetComms.Protocols.Common
{
    /// <summary>
    /// Creates the HTTP clients used to talk to a drive.
    /// </summary>
    public static class HttpFactory
    {
        /// <summary>
        /// The client's encoding maps every byte to the character of the same code and back, so
        /// file bytes that pass through a string arrive unchanged.
        /// </summary>
        public static WebClient CreateWebClient()
        {
            WebClient webClient = new WebClient();
            webClient.Encoding = Encoding.GetEncoding("ISO-8859-1");
            return webClient;
        }

        public static HttpWebRequest CreateGet(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            return request;
        }
    }
}

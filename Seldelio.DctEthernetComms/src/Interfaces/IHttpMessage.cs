namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// An HTTP request and its response; the response is filled in only through SetResponseBytes.
    /// </summary>
    public interface IHttpMessage : IMessage
    {
        string RequestUrl { get; }
        /// <summary>
        /// Stays empty until a response has been set.
        /// </summary>
        string Response { get; }

        /// <summary>
        /// file transfer calls this method and the MessageReceived event shows the message arrived
        /// Decided to go for this model rather than message received event, so all messages start at 
        /// transport class and move outwards as responses are received as opposed to concentric events that
        /// start in the middle and work outwards to xfertransport layer.
        /// The HttpMessage object is immutable so we return a copy with the response filled in.
        /// No other layer has the ability to modify the HttpMessage class, although the underyling getter
        /// method is public for DEBUG purposes since this is not advertised publically.
        /// </summary>
        void SetResponseBytes(byte[] response);
    }

}

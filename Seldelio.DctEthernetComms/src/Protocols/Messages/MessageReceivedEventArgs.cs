/*
 * Event data for a received device reply; both constructors leave the text null, so callers fill
 * it through its property.
 */
using System;

namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    public class MessageReceivedEventArgs : EventArgs
    {
        private string message;
        /// <summary>
        /// Backed by the same field the one-argument constructor fills.
        /// </summary>
        public ResponseMessage DeviceUdpReply
        {
            get { return deviceReply; }
            set { deviceReply = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        private ResponseMessage deviceReply;

        /// <summary>
        /// Leaves both the reply and the text null.
        /// </summary>
        public MessageReceivedEventArgs() : base()
        {
        }
        public MessageReceivedEventArgs(ResponseMessage deviceReply) : base() 
        {
            this.deviceReply = deviceReply;

        }
    }
}

using System;

namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    /// <summary>
    /// What a transport hands up: the kind of event and, for Data, the bytes received; Text
    /// carries the reason of an error or an information line.
    /// </summary>
    public class TransportMessage : EventArgs
    {
        public TransportMessage(TransportMessageType messageType, byte[] data, string text = null)
        {
            this.MessageType = messageType;
            this.Data = data;
            this.Text = text;
        }

        public TransportMessageType MessageType { get; private set; }

        public byte[] Data { get; private set; }

        public string Text { get; private set; }
    }
}

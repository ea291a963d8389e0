/*
 * Transport contract: open with a protocol, close, send messages asynchronously, and raise
 * TransportMessage events.
 */
using Seldelio.DctEthernetComms.Protocols.Messages;
using System;

namespace Seldelio.DctEthernetComms.Interfaces
{
	public interface ITransport
	{
        event EventHandler<TransportMessage> OnMessage;
	    void Open(IProtocol protocol);
	    void Close();		
        void SendAsyncMessage(IMessage message);
    }
}

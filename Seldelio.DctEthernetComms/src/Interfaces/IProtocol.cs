/*
 * Protocol endpoint contract: a name, a URL, and an event raised for each IMessage.
 */
using Seldelio.DctEthernetComms.Protocols.Messages;
using System;

namespace Seldelio.DctEthernetComms.Interfaces
{
	public interface IProtocol
	{
        event EventHandler<IMessage> OnMessage;
	    string Protocol { get; }
	    string Url { get; }
	}
} 

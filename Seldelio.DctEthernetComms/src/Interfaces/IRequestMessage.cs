/*
 * Request message addressed to a drive IP that can be serialised to bytes.
 */
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
	public interface IRequestMessage
	{
        IPAddress IpAddress { get; set; }
		byte[] ToByteArray();		
	}
}

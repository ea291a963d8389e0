/*
 * Describes a local network adapter: name, address, subnet, MAC text, extended name and a
 * UDP-client status flag.
 */
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface INetworkAdapter
    {
        string Name { get; set; }
        IPAddress IpAddress { get; set; }
        IPAddress Subnet { get; set; }
        string MacId { get; set; }
        bool UdpClientOk { get; set; }
        string NameExt { get; set; }
    }
}

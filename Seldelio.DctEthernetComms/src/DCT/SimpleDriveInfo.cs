using System.Net;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.DCT
{
    /// <summary>
    /// A drive as its UDP reply describes it, with the local adapter the reply came in on. The
    /// settable members start from the reply and hold the changes that UpdateDriveSettings sends.
    /// Two of them are equal when they have the same MAC, so a list keeps one entry per drive.
    /// </summary>
    public class SimpleDriveInfo : ISimpleDriveInfo5
    {
        public SimpleDriveInfo(ResponseMessage reply, IPAddress adapterIp, IPAddress adapterSubnetMask, string adapterName)
        {
            this.Reply = reply;
            this.LocalEthernetAdapter = adapterIp;
            this.LocalSubnet = adapterSubnetMask;
            this.LocalEthernetAdapterName = adapterName;
            this.DriveName = reply.ShortName;
            this.IpAddress = reply.IpAddress;
            this.Subnet = reply.Subnet;
            this.Gateway = reply.Gateway;
            this.TcpPort = reply.TcpPort;
            this.DhcpEnabled = reply.DhcpEnabledAutoFlag;
            this.AutoIpEnabled = reply.AutoIPEnabledAutoFlag;
            this.WebServerEnabled = reply.HttpServerEnabled;
            this.TamperProofSet = reply.TamperProofSet;
        }

        /// <summary>
        /// The reply this drive was built from; requests to the drive start from its bytes.
        /// </summary>
        internal ResponseMessage Reply { get; private set; }

        public string DriveName { get; set; }
        public IPAddress IpAddress { get; set; }
        public IPAddress Subnet { get; set; }
        public IPAddress Gateway { get; set; }
        public ushort TcpPort { get; set; }
        public bool DhcpEnabled { get; set; }
        public bool AutoIpEnabled { get; set; }
        public bool WebServerEnabled { get; set; }
        public bool TamperProofSet { get; set; }

        public IPAddress LocalEthernetAdapter { get; private set; }
        public IPAddress LocalSubnet { get; private set; }
        public string LocalEthernetAdapterName { get; private set; }

        /// <summary>
        /// Files and scope are served by the drive's web server.
        /// </summary>
        public bool FileBrowserSupport => this.Reply.HttpServerEnabled;
        public bool ScopeSupport => this.Reply.HttpServerEnabled;

        public string Firmware => this.Reply.FwVersion;
        public byte[] MacId => this.Reply.MacId;
        public string MacIdString => this.Reply.MacIdString;
        public InverterType DriveType => this.Reply.DriveType;
        public byte AutoFlags => this.Reply.AutoFlags;
        public byte TpFlags => this.Reply.TpFlags;
        public byte SFlags => this.Reply.SFlags;
        public string BootLoaderVersion => this.Reply.BootVersion;
        public bool FullDuplex => this.Reply.FullDuplex;
        public bool Link100Mbps => this.Reply.Link100Mbps;
        public bool DriveRunning => this.Reply.DriveRunning;
        public bool DuplicateIpAddress => this.Reply.DuplicateIpAddress;
        public string MsgType => this.Reply.MsgType;
        public string SerialNo => this.Reply.SerialNo;
        public string Version => this.Reply.Version.ToString();

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is SimpleDriveInfo other && other.MacIdString == this.MacIdString;
        }

        public override int GetHashCode()
        {
            return this.MacIdString.GetHashCode();
        }
    }
}

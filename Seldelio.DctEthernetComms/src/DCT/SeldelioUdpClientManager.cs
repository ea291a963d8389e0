using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldelio.DctEthernetComms.Common;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.DCT
{
    /// <summary>
    /// The one UDP side of the library: a SeldelioUdpClient on every local IPv4 adapter, opened
    /// when first needed and again after Dispose. A request to one address goes out only through
    /// the adapter whose subnet holds that address; only FindDrives without a subnet scan
    /// broadcasts, on every adapter. Every reply is passed on through UdpMessageReceived with the
    /// receiving SeldelioUdpClient as the sender.
    /// </summary>
    public class SeldelioUdpClientManager : IDisposable
    {
        /// <summary>
        /// UDP port on which drives take requests (layout in RequestDeviceDetailsChange).
        /// </summary>
        public const int DrivePort = 1001;

        private readonly List<SeldelioUdpClient> clients = new List<SeldelioUdpClient>();

        public static SeldelioUdpClientManager Instance { get; } = new SeldelioUdpClientManager();

        private SeldelioUdpClientManager()
        {
        }

        public event EventHandler<MessageReceivedEventArgs> UdpMessageReceived;

        /// <summary>
        /// The network scanned by FindDrives(true), as its address, e.g. "192.168.1.0"; hosts 1 to
        /// 254 of it are asked.
        /// </summary>
        public string SubnetToScan { get; set; }

        /// <summary>
        /// Asks the drives to announce themselves: a broadcast on every adapter, or with scanSubNet
        /// one request to each host of SubnetToScan.
        /// </summary>
        public void FindDrives(bool scanSubNet)
        {
            if (scanSubNet)
            {
                IPAddress subnet;
                if (IPAddress.TryParse(this.SubnetToScan, out subnet))
                {
                    byte[] host = subnet.GetAddressBytes();
                    List<SeldelioUdpClient> openClients = this.OpenClients();
                    for (int i = 1; i < 255; i++)
                    {
                        host[3] = (byte)i;
                        IPAddress ipAddress = new IPAddress(host);
                        ClientFor(ipAddress, openClients)?.UdpRequest(FindRequest(ipAddress));
                    }
                }
            }
            else
            {
                foreach (SeldelioUdpClient client in this.OpenClients())
                {
                    client.UdpRequest(new RequestDeviceDetailsChange(client.AdapterSubnetMask, true) { MsgCode = 'F' });
                }
            }
        }

        public void FindDriveByIpAddress(IPAddress ipAddress)
        {
            this.ClientFor(ipAddress)?.UdpRequest(FindRequest(ipAddress));
        }

        private static RequestDeviceDetailsChange FindRequest(IPAddress ipAddress)
        {
            return new RequestDeviceDetailsChange(IPAddress.Any, false) { MsgCode = 'F', IpAddress = ipAddress };
        }

        public void WinkDrive(ISimpleDriveInfo drive)
        {
            RequestDeviceDetailsChange request = CreateRequest(drive);
            request.MsgCode = 'W';
            this.ClientFor(drive.IpAddress)?.UdpRequest(request, drive.IpAddress);
        }

        /// <summary>
        /// Sends the drive's settable members (address, subnet, gateway, name, DHCP, auto IP and
        /// TCP port) to the drive that answered at originalIpAddress.
        /// </summary>
        public void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash)
        {
            RequestDeviceDetailsChange request = CreateRequest(updatedSimpleDriveInfo);
            request.IpAddress = updatedSimpleDriveInfo.IpAddress;
            request.Subnet = updatedSimpleDriveInfo.Subnet;
            request.Gateway = updatedSimpleDriveInfo.Gateway;
            request.DriveName = updatedSimpleDriveInfo.DriveName;
            request.DhcpEnabled = updatedSimpleDriveInfo.DhcpEnabled;
            request.AutoIpEnabled = updatedSimpleDriveInfo.AutoIpEnabled;
            request.TcpPort = updatedSimpleDriveInfo.TcpPort;
            request.VersionBytes = new byte[] { 2, 1 };
            request.SaveToFlash = saveToFlash;
            this.ClientFor(originalIpAddress)?.UdpRequest(request, originalIpAddress);
        }

        /// <summary>
        /// Asks the drive to enter boot mode; it replies 'S' when it has.
        /// </summary>
        public void GotoBootMode(ISimpleDriveInfo4 drive)
        {
            RequestDeviceDetailsChange request = CreateRequest(drive);
            request.TcpPort = 0;
            request.BootMode = true;
            this.ClientFor(drive.IpAddress)?.UdpRequest(request, drive.IpAddress);
        }

        /// <summary>
        /// Sends the address, subnet and gateway given with the drive's TCP port.
        /// </summary>
        public void UpdateTcpEthernetPortSettings(ISimpleDriveInfo4 drive, IPAddress ip, IPAddress subnet, IPAddress gateway)
        {
            RequestDeviceDetailsChange request = CreateRequest(drive);
            request.IpAddress = ip;
            request.Subnet = subnet;
            request.Gateway = gateway;
            request.TcpPort = drive.TcpPort;
            request.VersionBytes = new byte[] { 2, 1 };
            this.ClientFor(drive.IpAddress)?.UdpRequest(request, drive.IpAddress);
        }

        /// <summary>
        /// A settings request that repeats the drive's last reply, so it names that drive.
        /// </summary>
        private static RequestDeviceDetailsChange CreateRequest(ISimpleDriveInfo drive)
        {
            RequestDeviceDetailsChange request = new RequestDeviceDetailsChange(IPAddress.Any, false);
            request.InitializeDetailFromResponseByteArray(((SimpleDriveInfo)drive).Reply.ToByteArray());
            return request;
        }

        /// <summary>
        /// The client of the adapter whose subnet holds the address, or null when none does.
        /// </summary>
        private SeldelioUdpClient ClientFor(IPAddress ipAddress)
        {
            return ClientFor(ipAddress, this.OpenClients());
        }

        private static SeldelioUdpClient ClientFor(IPAddress ipAddress, List<SeldelioUdpClient> openClients)
        {
            return openClients.FirstOrDefault(c => Network(c.AdapterIpAddress, c.AdapterSubnetMask) == Network(ipAddress, c.AdapterSubnetMask));
        }

        private static uint Network(IPAddress address, IPAddress mask)
        {
            return BitConverter.ToUInt32(address.GetAddressBytes(), 0) & BitConverter.ToUInt32(mask.GetAddressBytes(), 0);
        }

        /// <summary>
        /// Opens a client on every IPv4 address of an adapter that is not down (Mono reports the
        /// loopback adapter's state as Unknown) and has none yet; sets Global.UDP_DCT_SocketError
        /// when one cannot be opened.
        /// </summary>
        private List<SeldelioUdpClient> OpenClients()
        {
            lock (this.clients)
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus != OperationalStatus.Down))
                {
                    foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork && !this.clients.Any(c => c.AdapterIpAddress.Equals(address.Address)))
                        {
                            try
                            {
                                SeldelioUdpClient client = new SeldelioUdpClient(address.Address, address.IPv4Mask, adapter.Name, DrivePort);
                                client.UdpReceivedMessage += this.Client_UdpReceivedMessage;
                                this.clients.Add(client);
                            }
                            catch (SocketException)
                            {
                                SetSocketError();
                            }
                        }
                    }
                }
                return this.clients.ToList();
            }
        }

        /// <summary>
        /// Apart from OpenClients because Global also holds the main window, whose type cannot be
        /// loaded where WPF is missing (under Mono), and a method that names Global fails there.
        /// </summary>
        private static void SetSocketError()
        {
            Global.UDP_DCT_SocketError = true;
        }

        private void Client_UdpReceivedMessage(object sender, MessageReceivedEventArgs e)
        {
            this.UdpMessageReceived?.Invoke(sender, e);
        }

        /// <summary>
        /// Closes every client; the next request opens them again.
        /// </summary>
        public void Dispose()
        {
            lock (this.clients)
            {
                foreach (SeldelioUdpClient client in this.clients)
                {
                    client.UdpReceivedMessage -= this.Client_UdpReceivedMessage;
                    client.Dispose();
                }
                this.clients.Clear();
            }
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.DCT
{
    /// <summary>
    /// A UDP socket on one local adapter (its address, on a port of the system's choice) that sends
    /// drive requests to the drives' port and raises UdpReceivedMessage for every datagram that
    /// comes back.
    /// </summary>
    public class SeldelioUdpClient : IDisposable
    {
        private readonly UdpClient udpClient;
        private readonly int port;
        private volatile bool disposed;

        /// <summary>
        /// Raised on the receiving thread; DeviceUdpReply is null when the datagram is not a drive
        /// reply.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;

        /// <summary>
        /// Opens the socket on localIp; port is the drives' UDP port that requests go to. Throws
        /// SocketException when the socket cannot be opened.
        /// </summary>
        public SeldelioUdpClient(IPAddress localIp, IPAddress localSubnetMask, string adapterName, int port)
        {
            this.AdapterIpAddress = localIp;
            this.AdapterSubnetMask = localSubnetMask;
            this.AdapterName = adapterName;
            this.port = port;
            this.udpClient = new UdpClient(new IPEndPoint(localIp, 0)) { EnableBroadcast = true };
            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        public IPAddress AdapterIpAddress { get; private set; }
        public IPAddress AdapterSubnetMask { get; private set; }
        public string AdapterName { get; private set; }

        /// <summary>
        /// Sends the request to destination, or when that is null to 255.255.255.255 if the
        /// request is a broadcast and to its IpAddress if not.
        /// </summary>
        public void UdpRequest(RequestDeviceDetailsChange request, IPAddress destination = null)
        {
            destination = destination ?? (request.UseBroadcast ? IPAddress.Broadcast : request.IpAddress);
            byte[] datagram = request.ToByteArray();
            this.udpClient.Send(datagram, datagram.Length, new IPEndPoint(destination, this.port));
        }

        private void Listen()
        {
            while (!this.disposed)
            {
                try
                {
                    IPEndPoint remote = null;
                    byte[] datagram = this.udpClient.Receive(ref remote);
                    ResponseMessage reply = null;
                    try
                    {
                        reply = new ResponseMessage(datagram);
                    }
                    catch (ArgumentException)
                    {
                    }
                    this.UdpReceivedMessage?.Invoke(this, new MessageReceivedEventArgs(reply));
                }
                catch (SocketException)
                {
                    // Windows reports here a host of a subnet scan where no drive listens; the
                    // socket stays usable. After Dispose the loop ends.
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        public void Dispose()
        {
            this.disposed = true;
            this.udpClient.Close();
        }
    }
}

/*
 * Stand-in drive's UDP side (see DriveStandIn.cs): discovery, wink, settings and boot mode on
 * UdpPort of the drive's address. Requests and replies follow the layouts written at the top of
 * the library's RequestDeviceDetailsChange and ResponseMessage; every reply goes to the sender's
 * address and port and is built from the drive's settings. A datagram that is not a request gets
 * no reply.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DriveStandIn
{
    public partial class DriveStandIn
    {
        /// <summary>
        /// The UDP port on which drives take requests.
        /// </summary>
        public const int UdpPort = 1001;

        private const int DatagramLength = 87;

        private UdpClient udpServer;

        /// <summary>
        /// How many times the drive has been winked.
        /// </summary>
        public int Winks { get; private set; }

        partial void StartUdp()
        {
            this.udpServer = new UdpClient(new IPEndPoint(this.Address, UdpPort));
            new Thread(this.ServeUdp) { IsBackground = true }.Start();
        }

        partial void StopUdp()
        {
            this.udpServer.Close();
        }

        private void ServeUdp()
        {
            while (this.running)
            {
                try
                {
                    IPEndPoint sender = null;
                    byte[] reply = this.AnswerUdp(this.udpServer.Receive(ref sender));
                    if (reply != null)
                    {
                        this.udpServer.Send(reply, reply.Length, sender);
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// The reply to one datagram, or null when it gets none.
        /// </summary>
        private byte[] AnswerUdp(byte[] request)
        {
            if (request.Length < DatagramLength || Encoding.ASCII.GetString(request, 0, 4) != "SDCT")
            {
                return null;
            }
            bool forThisDrive = request.Skip(8).Take(6).SequenceEqual(this.MacId);
            switch ((char)request[4])
            {
                case 'F':
                    return this.Announcement('R');
                case 'W':
                    if (!forThisDrive)
                    {
                        return null;
                    }
                    this.Winks++;
                    return this.Announcement('W');
                case 'U':
                    if (!forThisDrive)
                    {
                        return null;
                    }
                    if ((request[29] & 0x01) != 0)
                    {
                        this.BootMode = true;
                        return this.Announcement('S');
                    }
                    this.Address = new IPAddress(request.Skip(14).Take(4).ToArray());
                    this.Subnet = new IPAddress(request.Skip(18).Take(4).ToArray());
                    this.Gateway = new IPAddress(request.Skip(22).Take(4).ToArray());
                    if (request[5] >= 2)
                    {
                        this.TcpPort = (ushort)((request[26] << 8) | request[27]);
                    }
                    this.DhcpEnabled = (request[28] & 0x01) != 0;
                    this.AutoIpEnabled = (request[28] & 0x02) != 0;
                    this.DriveName = Encoding.ASCII.GetString(request, 31, 16).TrimEnd('\0');
                    return this.Announcement('U');
                default:
                    return null;
            }
        }

        /// <summary>
        /// The drive's settings as a reply with the given MsgCode. The drive always serves HTTP and
        /// reports a full duplex 100 Mbps link.
        /// </summary>
        private byte[] Announcement(char msgCode)
        {
            byte[] reply = new byte[DatagramLength];
            Encoding.ASCII.GetBytes("SDCT").CopyTo(reply, 0);
            reply[4] = (byte)msgCode;
            reply[5] = 2;
            reply[6] = 1;
            reply[7] = this.DriveType;
            this.MacId.CopyTo(reply, 8);
            this.Address.GetAddressBytes().CopyTo(reply, 14);
            this.Subnet.GetAddressBytes().CopyTo(reply, 18);
            this.Gateway.GetAddressBytes().CopyTo(reply, 22);
            reply[26] = (byte)(this.TcpPort >> 8);
            reply[27] = (byte)this.TcpPort;
            reply[28] = (byte)((this.DhcpEnabled ? 0x01 : 0) | (this.AutoIpEnabled ? 0x02 : 0));
            reply[29] = (byte)((this.BootMode ? 0x01 : 0) | (this.DriveRunning ? 0x02 : 0) | 0x08 | (this.TamperProofSet ? 0x10 : 0));
            reply[30] = 0x03;
            Encoding.ASCII.GetBytes(this.DriveName).CopyTo(reply, 31);
            Encoding.ASCII.GetBytes(this.SerialNo).CopyTo(reply, 47);
            Encoding.ASCII.GetBytes(this.FirmwareVersion).CopyTo(reply, 63);
            Encoding.ASCII.GetBytes(this.BootVersion).CopyTo(reply, 75);
            return reply;
        }
    }
}

/*
 * A request to a drive over UDP, sent to the drive's port SeldelioUdpClientManager.DrivePort; the
 * drive answers the sender's address and port with a ResponseMessage. It has the same 87-byte
 * layout as ResponseMessage (see there), read as follows:
 *
 * offset size field
 *   0     4   "SDCT" in ASCII
 *   4     1   MsgCode: 'F' find (every drive that gets it announces itself with 'R'),
 *             'W' wink (the drive flashes its display and replies 'W'),
 *             'U' change settings (the drive stores them and replies 'U'; with SFlags bit0 it enters
 *             boot mode instead, changes nothing else and replies 'S');
 *             'W' and 'U' are taken only by the drive whose MAC is at offset 8
 *   5     2   version: 2.x when the TCP port at offset 26 is to be taken, 1.x when the drive keeps
 *             its own TCP port
 *   8     6   MAC address of the drive meant
 *  14    12   new IP address, subnet mask and gateway
 *  26     2   new TCP port, big-endian
 *  28     1   AutoFlags: bit0 DHCP enabled, bit1 auto IP enabled
 *  29     1   SFlags: bit0 enter boot mode, bit5 save the settings to flash (other bits not read)
 *  31    16   new short name, ASCII, zero padded
 *  47    40   not read
 * A find is read no further than its MsgCode.
 */
using System;
using System.Net;
using System.Text;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    /// <summary>
    /// A find, wink, settings or boot mode request to a drive; see the layout above.
    /// </summary>
    public class RequestDeviceDetailsChange : IRequestMessage
    {
        private readonly byte[] bytes = new byte[ResponseMessage.Length];

        /// <summary>
        /// A settings request ('U') with the given subnet mask; with useBroadcast it goes to every
        /// drive on the sending adapter's network (255.255.255.255) instead of to IpAddress.
        /// </summary>
        public RequestDeviceDetailsChange(IPAddress subnet, bool useBroadcast)
        {
            Encoding.ASCII.GetBytes(ResponseMessage.Signature).CopyTo(this.bytes, 0);
            this.MsgCode = 'U';
            this.Subnet = subnet;
            this.UseBroadcast = useBroadcast;
        }

        public bool UseBroadcast { get; private set; }

        public char MsgCode
        {
            get { return (char)this.bytes[4]; }
            set { this.bytes[4] = (byte)value; }
        }

        public byte[] VersionBytes
        {
            get { return new[] { this.bytes[5], this.bytes[6] }; }
            set { value.CopyTo(this.bytes, 5); }
        }

        public IPAddress IpAddress
        {
            get { return this.Address(14); }
            set { value.GetAddressBytes().CopyTo(this.bytes, 14); }
        }

        public IPAddress Subnet
        {
            get { return this.Address(18); }
            set { value.GetAddressBytes().CopyTo(this.bytes, 18); }
        }

        public IPAddress Gateway
        {
            get { return this.Address(22); }
            set { value.GetAddressBytes().CopyTo(this.bytes, 22); }
        }

        public ushort TcpPort
        {
            get { return (ushort)((this.bytes[26] << 8) | this.bytes[27]); }
            set
            {
                this.bytes[26] = (byte)(value >> 8);
                this.bytes[27] = (byte)value;
            }
        }

        public bool DhcpEnabled
        {
            get { return (this.bytes[28] & 0x01) != 0; }
            set { this.SetBit(28, 0x01, value); }
        }

        public bool AutoIpEnabled
        {
            get { return (this.bytes[28] & 0x02) != 0; }
            set { this.SetBit(28, 0x02, value); }
        }

        public bool BootMode
        {
            get { return (this.bytes[29] & 0x01) != 0; }
            set { this.SetBit(29, 0x01, value); }
        }

        public bool SaveToFlash
        {
            get { return (this.bytes[29] & 0x20) != 0; }
            set { this.SetBit(29, 0x20, value); }
        }

        public string DriveName
        {
            get { return Encoding.ASCII.GetString(this.bytes, 31, 16).TrimEnd('\0'); }
            set
            {
                Array.Clear(this.bytes, 31, 16);
                Encoding.ASCII.GetBytes(value, 0, Math.Min(value.Length, 16), this.bytes, 31);
            }
        }

        /// <summary>
        /// Takes every field after the MsgCode from a drive's reply (ResponseMessage.ToByteArray),
        /// so the request names that drive and repeats its settings until they are set here.
        /// </summary>
        public void InitializeDetailFromResponseByteArray(byte[] responseBytes)
        {
            Array.Copy(responseBytes, 5, this.bytes, 5, ResponseMessage.Length - 5);
        }

        public byte[] ToByteArray()
        {
            return (byte[])this.bytes.Clone();
        }

        private IPAddress Address(int offset)
        {
            byte[] address = new byte[4];
            Array.Copy(this.bytes, offset, address, 0, 4);
            return new IPAddress(address);
        }

        private void SetBit(int offset, byte mask, bool value)
        {
            this.bytes[offset] = (byte)(value ? this.bytes[offset] | mask : this.bytes[offset] & ~mask);
        }
    }
}

/*
 * A drive's UDP reply (its announcement). RequestDeviceDetailsChange uses the same layout.
 *
 * offset size field
 *   0     4   "SDCT" in ASCII
 *   4     1   MsgCode: 'R' announcement (reply to a find), 'W' wink done, 'U' settings updated,
 *             'S' boot mode entered
 *   5     2   version: major, minor
 *   7     1   drive type (InverterType value)
 *   8     6   MAC address
 *  14     4   IP address
 *  18     4   subnet mask
 *  22     4   gateway
 *  26     2   TCP port, big-endian
 *  28     1   AutoFlags: bit0 DHCP enabled, bit1 auto IP enabled
 *  29     1   SFlags: bit0 boot mode, bit1 drive running, bit2 duplicate IP address,
 *             bit3 HTTP server enabled, bit4 tamper proof set
 *  30     1   TpFlags: bit0 full duplex, bit1 link at 100 Mbps
 *  31    16   short name, ASCII, zero padded
 *  47    16   serial number, ASCII, zero padded
 *  63    12   firmware version, ASCII, zero padded
 *  75    12   boot loader version, ASCII, zero padded
 *  87         (length)
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Protocols.Messages
{
    /// <summary>
    /// A drive's UDP reply decoded from its bytes; ToByteArray gives the same bytes back.
    /// </summary>
    public class ResponseMessage : IResponseMessage
    {
        public const string Signature = "SDCT";
        public const int Length = 87;

        private readonly byte[] bytes;

        /// <summary>
        /// Throws ArgumentException when the bytes are not a drive reply.
        /// </summary>
        public ResponseMessage(byte[] bytes)
        {
            if (bytes == null || bytes.Length < Length || Encoding.ASCII.GetString(bytes, 0, 4) != Signature)
            {
                throw new ArgumentException("Not a drive reply");
            }
            this.bytes = bytes.Take(Length).ToArray();
        }

        public char MsgCode => (char)bytes[4];

        public string MsgType
        {
            get
            {
                switch (MsgCode)
                {
                    case 'R': return "Announcement";
                    case 'W': return "Wink";
                    case 'U': return "SettingsUpdated";
                    case 'S': return "BootMode";
                    default: return MsgCode.ToString();
                }
            }
        }

        public Version Version => new Version(bytes[5], bytes[6]);
        public InverterType DriveType => (InverterType)bytes[7];
        public byte[] MacId => bytes.Skip(8).Take(6).ToArray();
        public string MacIdString => BitConverter.ToString(MacId);
        public IPAddress IpAddress => Address(14);
        public IPAddress Subnet => Address(18);
        public IPAddress Gateway => Address(22);
        public ushort TcpPort => (ushort)((bytes[26] << 8) | bytes[27]);

        public byte AutoFlags => bytes[28];
        public byte SFlags => bytes[29];
        public byte TpFlags => bytes[30];

        public bool DhcpEnabledAutoFlag => (AutoFlags & 0x01) != 0;
        public bool AutoIPEnabledAutoFlag => (AutoFlags & 0x02) != 0;
        public bool BootMode => (SFlags & 0x01) != 0;
        public bool DriveRunning => (SFlags & 0x02) != 0;
        public bool DuplicateIpAddress => (SFlags & 0x04) != 0;
        public bool HttpServerEnabled => (SFlags & 0x08) != 0;
        public bool TamperProofSet => (SFlags & 0x10) != 0;
        public bool FullDuplex => (TpFlags & 0x01) != 0;
        public bool Link100Mbps => (TpFlags & 0x02) != 0;

        public string ShortName => Text(31, 16);
        public string SerialNo => Text(47, 16);
        public string FwVersion => Text(63, 12);
        public string BootVersion => Text(75, 12);

        public byte[] ToByteArray()
        {
            return (byte[])bytes.Clone();
        }

        private IPAddress Address(int offset)
        {
            return new IPAddress(bytes.Skip(offset).Take(4).ToArray());
        }

        private string Text(int offset, int size)
        {
            return Encoding.ASCII.GetString(bytes, offset, size).TrimEnd('\0');
        }
    }
}

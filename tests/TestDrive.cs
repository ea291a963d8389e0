using System.Net;
using System.Text;
using Seldelio.DctEthernetComms.DCT;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.Tests
{
    internal static class TestDrive
    {
        /// <summary>
        /// The drive as discovery finds it on the loopback adapter, from a reply made of bytes.
        /// </summary>
        public static ISimpleDriveInfo5 At(IPAddress address, InverterType driveType)
        {
            byte[] reply = new byte[ResponseMessage.Length];
            Encoding.ASCII.GetBytes(ResponseMessage.Signature).CopyTo(reply, 0);
            reply[4] = (byte)'R';
            reply[7] = (byte)driveType;
            address.GetAddressBytes().CopyTo(reply, 14);
            return new SimpleDriveInfo(new ResponseMessage(reply), IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), "lo");
        }
    }
}

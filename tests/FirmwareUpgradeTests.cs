using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Seldelio.DctEthernetComms.DCT;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;
using Xunit;

namespace Seldelio.DctEthernetComms.Tests
{
    /// <summary>
    /// Whole upgrades of a drive stand-in: boot mode over UDP, then the file over TCP port 1000.
    /// </summary>
    [Collection("Udp")]
    public class FirmwareUpgradeTests
    {
        /// <summary>
        /// The drive's announcement, and the client of the manager that received it.
        /// </summary>
        private static ResponseMessage Announcement(IPAddress address, out SeldelioUdpClient client)
        {
            var replies = new BlockingCollection<Tuple<object, ResponseMessage>>();
            EventHandler<MessageReceivedEventArgs> handler = (s, e) =>
            {
                if (e.DeviceUdpReply != null && e.DeviceUdpReply.MsgCode == 'R' && e.DeviceUdpReply.IpAddress.Equals(address))
                {
                    replies.Add(Tuple.Create(s, e.DeviceUdpReply));
                }
            };
            SeldelioUdpClientManager.Instance.UdpMessageReceived += handler;
            try
            {
                SeldelioUdpClientManager.Instance.FindDriveByIpAddress(address);
                Tuple<object, ResponseMessage> reply;
                Assert.True(replies.TryTake(out reply, 3000), "no announcement from " + address);
                client = (SeldelioUdpClient)reply.Item1;
                return reply.Item2;
            }
            finally
            {
                SeldelioUdpClientManager.Instance.UdpMessageReceived -= handler;
            }
        }

        [Fact]
        public void UpgraderTakesTheDriveThroughEachStateToTheFilesVersion()
        {
            IPAddress address = IPAddress.Parse("127.0.0.51");
            using (var drive = new DriveStandIn.DriveStandIn(address))
            {
                drive.Start();
                SeldelioUdpClient client;
                ResponseMessage reply = Announcement(address, out client);
                var messages = new ConcurrentQueue<string>();

                using (var upgrader = new SeldelioFwUpgrader(new SimpleDriveInfo(reply, client.AdapterIpAddress, client.AdapterSubnetMask, client.AdapterName)))
                {
                    upgrader.TcpReceivedMessage += (s, e) => messages.Enqueue(e.Message);
                    upgrader.GotoBootMode(true);
                    Assert.True(drive.BootMode);
                    upgrader.SendFwStream(new FirmwareFile(FirmwareBytes.Make("3.1.7")));
                    Assert.True(SpinWait.SpinUntil(() => upgrader.DriveState == DriveState.FlashProgramComplete, 5000));
                }

                Assert.Equal(new[] { "ReadyToReceive", "ClientHeaderReceived", "FlashErased", "FlashProgramComplete" }, messages.Take(4));
                Assert.Equal("3.1.7", Announcement(address, out client).FwVersion);
            }
        }

        [Fact]
        public void OriginalUpgraderSendsTheStreamItRead()
        {
            IPAddress address = IPAddress.Parse("127.0.0.52");
            using (var drive = new DriveStandIn.DriveStandIn(address))
            {
                drive.Start();
                SeldelioUdpClient client;
                ResponseMessage reply = Announcement(address, out client);

                using (var upgrader = new SeldelioFwUpgraderOriginal(reply, client.AdapterIpAddress, client.AdapterSubnetMask, SeldelioUdpClientManager.DrivePort))
                {
                    upgrader.GotoBootMode(true);
                    Assert.True(drive.BootMode);
                    upgrader.GetFwBytes(new MemoryStream(FirmwareBytes.Make("4.0.2", FirmwareBytes.FactoryApplication)));
                    Assert.True(upgrader.ValidFirmware);
                    upgrader.SendFwStream();
                    Assert.True(SpinWait.SpinUntil(() => upgrader.DriveState == DriveState.FlashProgramComplete, 5000));
                }

                Assert.Equal("4.0.2", Announcement(address, out client).FwVersion);
            }
        }
    }
}

/*
 * Runs whole firmware upgrades against DriveStandIn drives, plus one drive side played by a bare
 * TcpListener. Announcement asks the shared UDP client manager to find a drive by address, and
 * returns the drive's reply together with the client that received it. The reply and that client's
 * adapter settings build the upgrader; each test then puts the drive in boot mode, sends a
 * FirmwareFile, and checks the drive states reported through TcpReceivedMessage, in the order they
 * arrived. A new announcement afterwards shows the version that the drive now reports. Each test
 * uses a loopback address of its own, so no two drives clash.
 */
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
            // A blocking collection lets the test thread wait for a reply that arrives on the
            // manager's receiving thread.
            var replies = new BlockingCollection<Tuple<object, ResponseMessage>>();
            EventHandler<MessageReceivedEventArgs> handler = (s, e) =>
            {
                // Only replies with MsgCode 'R' from this address count, so announcements from
                // drives started by other tests are ignored.
                if (e.DeviceUdpReply != null && e.DeviceUdpReply.MsgCode == 'R' && e.DeviceUdpReply.IpAddress.Equals(address))
                {
                    // The sender is kept because the upgrader needs that client's adapter address,
                    // mask and name.
                    replies.Add(Tuple.Create(s, e.DeviceUdpReply));
                }
            };
            SeldelioUdpClientManager.Instance.UdpMessageReceived += handler;
            try
            {
                SeldelioUdpClientManager.Instance.FindDriveByIpAddress(address);
                Tuple<object, ResponseMessage> reply;
                // Waits up to three seconds for the drive's reply.
                Assert.True(replies.TryTake(out reply, 3000), "no announcement from " + address);
                client = (SeldelioUdpClient)reply.Item1;
                return reply.Item2;
            }
            finally
            {
                // The handler is removed even when the assert throws, so later announcements are
                // not added to this collection.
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
                    // GotoBootMode returns only after the drive has switched, so BootMode can be
                    // checked at once.
                    Assert.True(upgrader.GotoBootMode(true));
                    Assert.True(drive.BootMode);
                    upgrader.SendFwStream(new FirmwareFile(FirmwareBytes.Make("3.1.7")));
                    // SendFwStream returns before the transfer ends, so the test polls for up to
                    // five seconds for the final state.
                    Assert.True(SpinWait.SpinUntil(() => upgrader.DriveState == DriveState.FlashProgramComplete, 5000));
                    // The drive closes the connection as it restarts; that ends the upgrade's messages.
                    Thread.Sleep(500);
                    // The queue keeps arrival order, so this checks both the four states and the
                    // order they came in.
                    Assert.Equal(new[] { "ReadyToReceive", "ClientHeaderReceived", "FlashErased", "FlashProgramComplete" }, messages);
                }

                // After the upgrade, the drive has to announce the version written in the file's
                // header.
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

                var messages = new ConcurrentQueue<string>();

                // This upgrader takes the reply, adapter address, mask and port directly, and
                // reads the firmware from a stream before sending it.
                using (var upgrader = new SeldelioFwUpgraderOriginal(reply, client.AdapterIpAddress, client.AdapterSubnetMask, SeldelioUdpClientManager.DrivePort))
                {
                    upgrader.TcpReceivedMessage += (s, e) => messages.Enqueue(e.Message);
                    upgrader.GotoBootMode(true);
                    Assert.True(drive.BootMode);
                    upgrader.GetFwBytes(new MemoryStream(FirmwareBytes.Make("4.0.2", FirmwareBytes.FactoryApplication)));
                    // GetFwBytes checks the stream's header, which must make ValidFirmware true
                    // before SendFwStream is called without an argument.
                    Assert.True(upgrader.ValidFirmware);
                    upgrader.SendFwStream();
                    Assert.True(SpinWait.SpinUntil(() => upgrader.DriveState == DriveState.FlashProgramComplete, 5000));
                    Thread.Sleep(500);
                    Assert.Equal(new[] { "ReadyToReceive", "ClientHeaderReceived", "FlashErased", "FlashProgramComplete" }, messages);
                }

                Assert.Equal("4.0.2", Announcement(address, out client).FwVersion);
            }
        }

        [Fact]
        public void ConnectThatIsRefusedIsReported()
        {
            var messages = new BlockingCollection<string>();
            // Nothing listens on this address, so the TCP connect is refused.
            using (var upgrader = new SeldelioFwUpgrader(TestDrive.At(IPAddress.Parse("127.0.0.53"), InverterType.AC30)))
            {
                upgrader.TcpReceivedMessage += (s, e) => messages.Add(e.Message);
                upgrader.SendFwStream(new FirmwareFile(FirmwareBytes.Make("3.1.7")));
                string message;
                // Only some message within three seconds is required; its text is not checked.
                Assert.True(messages.TryTake(out message, 3000), "no message");
            }
        }

        /// <summary>
        /// A drive that takes the request and the header, then drops the connection while the
        /// program image is written: the failure is reported, and the upgrader stops reading there.
        /// </summary>
        [Fact]
        public void ConnectionDroppedWhileTheImageIsWrittenIsReported()
        {
            IPAddress address = IPAddress.Parse("127.0.0.54");
            // The listener plays the drive's side of the upgrade by hand, on the same port 1000.
            var listener = new System.Net.Sockets.TcpListener(address, 1000);
            listener.Start();
            var messages = new ConcurrentQueue<string>();
            try
            {
                using (var upgrader = new SeldelioFwUpgrader(TestDrive.At(address, InverterType.AC30)))
                {
                    upgrader.TcpReceivedMessage += (s, e) => messages.Enqueue(e.Message);
                    // 16 << 20 is 16,777,216 program bytes, so the upgrader is still writing when
                    // the connection drops.
                    upgrader.SendFwStream(new FirmwareFile(FirmwareBytes.Make("3.1.7", 0, 16 << 20)));
                    using (System.Net.Sockets.TcpClient drive = listener.AcceptTcpClient())
                    {
                        var stream = drive.GetStream();
                        // Each state byte is sent before the test reads what the upgrader sends
                        // next: 128 request bytes, then the header, then 1000 program bytes.
                        stream.WriteByte((byte)DriveState.ReadyToReceive);
                        Read(stream, 128);
                        stream.WriteByte((byte)DriveState.ClientHeaderReceived);
                        Read(stream, FirmwareFile.HeaderLength);
                        stream.WriteByte((byte)DriveState.FlashErased);
                        Read(stream, 1000);
                        // Lingering with a zero timeout makes the close reset the connection
                        // instead of ending it normally, so the upgrader's next write fails.
                        drive.LingerState = new System.Net.Sockets.LingerOption(true, 0);
                    }
                    // Gives the upgrader a second to report the failure before it is disposed.
                    Thread.Sleep(1000);
                }
            }
            finally
            {
                listener.Stop();
            }

            Assert.Equal(new[] { "ReadyToReceive", "ClientHeaderReceived", "FlashErased" }, messages.Take(3));
            // After the three states come one or two further messages that report the failure.
            Assert.InRange(messages.Count, 4, 5);
        }

        private static void Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            // Stream.Read can return fewer bytes than asked for, so the loop reads until count
            // bytes have arrived.
            for (int read = 0; read < count; )
            {
                read += stream.Read(buffer, read, count - read);
            }
        }
    }
}

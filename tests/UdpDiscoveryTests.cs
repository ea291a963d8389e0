using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Seldelio.DctEthernetComms.DCT;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;
using Xunit;
using Drive = DriveStandIn.DriveStandIn;

namespace Seldelio.DctEthernetComms.Tests
{
    /// <summary>
    /// Drive discovery, wink, settings and boot mode through SeldelioUdpClientManager, against
    /// drive stand-ins on 127.0.0.41 to 127.0.0.46; every request goes through the loopback
    /// adapter.
    /// </summary>
    [Collection("Udp")]
    public class UdpDiscoveryTests : IDisposable
    {
        /// <summary>
        /// This is the shared Instance, so settings such as SubnetToScan carry over from one test
        /// to the next.
        /// </summary>
        private readonly SeldelioUdpClientManager manager = SeldelioUdpClientManager.Instance;
        private readonly List<Drive> drives = new List<Drive>();
        /// <summary>
        /// The event handler adds to this list while test code reads it, so every access takes its
        /// lock.
        /// </summary>
        private readonly List<Tuple<SeldelioUdpClient, ResponseMessage>> received = new List<Tuple<SeldelioUdpClient, ResponseMessage>>();

        public UdpDiscoveryTests()
        {
            this.manager.UdpMessageReceived += this.Manager_UdpMessageReceived;
        }

        [Fact]
        public void FindDriveByIpAddressFindsTheDriveWithItsIdentityAndFlags()
        {
            Drive drive = this.StartDrive("127.0.0.41");
            drive.DriveName = "Pump 41";
            drive.DhcpEnabled = true;
            drive.TamperProofSet = true;

            this.manager.FindDriveByIpAddress(drive.Address);

            var found = this.WaitFor(drive, 'R');
            ResponseMessage reply = found.Item2;
            Assert.Equal(IPAddress.Loopback, found.Item1.AdapterIpAddress);
            Assert.Equal("Pump 41", reply.ShortName);
            Assert.Equal(InverterType.AC30, reply.DriveType);
            Assert.Equal(BitConverter.ToString(drive.MacId), reply.MacIdString);
            Assert.Equal("2.14.1", reply.FwVersion);
            Assert.Equal(drive.Address, reply.IpAddress);
            Assert.True(reply.DhcpEnabledAutoFlag && reply.TamperProofSet && reply.HttpServerEnabled);
            Assert.False(reply.BootMode || reply.AutoIPEnabledAutoFlag || reply.DriveRunning);

            // DriveBrowser disposes the shared manager when its dialog closes; the next search
            // opens the clients again.
            this.manager.Dispose();
            // Old replies are cleared so that the next WaitFor can only succeed on a reply
            // received after the clients reopen.
            lock (this.received)
            {
                this.received.Clear();
            }
            this.manager.FindDriveByIpAddress(drive.Address);
            Assert.Equal("Pump 41", this.WaitFor(drive, 'R').Item2.ShortName);
        }

        [Fact]
        public void SubnetScanFindsEachDriveOnce()
        {
            Drive first = this.StartDrive("127.0.0.42");
            Drive second = this.StartDrive("127.0.0.43");
            this.manager.SubnetToScan = "127.0.0.0";

            // Two scans, so each drive answers twice; the list keeps one entry per drive, as
            // DriveBrowser's DriveList does.
            this.manager.FindDrives(true);
            this.manager.FindDrives(true);
            // SpinUntil returns false after 3 s without throwing; a missing reply then shows up in
            // the final assert.
            SpinWait.SpinUntil(() => this.Replies(first, 'R').Count == 2 && this.Replies(second, 'R').Count == 2, 3000);

            var driveList = new List<ISimpleDriveInfo>();
            foreach (var reply in this.Replies(first, 'R').Concat(this.Replies(second, 'R')))
            {
                ISimpleDriveInfo drive = new SimpleDriveInfo(reply.Item2, reply.Item1.AdapterIpAddress, reply.Item1.AdapterSubnetMask, reply.Item1.AdapterName);
                // Contains uses SimpleDriveInfo's equality, so the second reply from a drive is
                // dropped and the list ends as first drive, then second.
                if (!driveList.Contains(drive))
                {
                    driveList.Add(drive);
                }
            }
            Assert.Equal(new[] { first.DriveName, second.DriveName }, driveList.Select(d => d.DriveName));
        }

        [Fact]
        public void WinkDriveWinksThatDrive()
        {
            Drive drive = this.StartDrive("127.0.0.44");
            ISimpleDriveInfo info = this.Find(drive);

            this.manager.WinkDrive(info);

            this.WaitFor(drive, 'W');
            Assert.Equal(1, drive.Winks);
        }

        [Fact]
        public void SettingsChangeShowsInTheNextAnnouncement()
        {
            Drive drive = this.StartDrive("127.0.0.45");
            SimpleDriveInfo info = this.Find(drive);
            // The clone keeps info unchanged, so info.IpAddress still names the address the drive
            // has before the update.
            var changed = (ISimpleDriveInfo4)info.Clone();
            changed.DriveName = "Renamed";
            changed.Gateway = IPAddress.Parse("127.0.0.254");
            changed.TcpPort = 1100;
            changed.DhcpEnabled = true;

            this.manager.UpdateDriveSettings(changed, info.IpAddress, true);
            this.WaitFor(drive, 'U');
            // Clearing removes the 'R' reply from Find, so WaitFor below waits for the
            // announcement sent after the update.
            lock (this.received)
            {
                this.received.Clear();
            }
            this.manager.FindDriveByIpAddress(info.IpAddress);

            ResponseMessage reply = this.WaitFor(drive, 'R').Item2;
            Assert.Equal("Renamed", reply.ShortName);
            Assert.Equal(IPAddress.Parse("127.0.0.254"), reply.Gateway);
            Assert.Equal(1100, reply.TcpPort);
            Assert.True(reply.DhcpEnabledAutoFlag);
            Assert.Equal(info.IpAddress, reply.IpAddress);
        }

        [Fact]
        public void GotoBootModeBringsTheBootModeReply()
        {
            Drive drive = this.StartDrive("127.0.0.46");
            SimpleDriveInfo info = this.Find(drive);

            this.manager.GotoBootMode(info);

            // A boot-mode request is answered with code 'S', and that reply's BootMode flag must
            // be set.
            Assert.True(this.WaitFor(drive, 'S').Item2.BootMode);
        }

        public void Dispose()
        {
            this.manager.UdpMessageReceived -= this.Manager_UdpMessageReceived;
            this.drives.ForEach(d => d.Dispose());
        }

        private Drive StartDrive(string address)
        {
            var drive = new Drive(IPAddress.Parse(address));
            drive.Start();
            this.drives.Add(drive);
            return drive;
        }

        private SimpleDriveInfo Find(Drive drive)
        {
            this.manager.FindDriveByIpAddress(drive.Address);
            var found = this.WaitFor(drive, 'R');
            return new SimpleDriveInfo(found.Item2, found.Item1.AdapterIpAddress, found.Item1.AdapterSubnetMask, found.Item1.AdapterName);
        }

        private Tuple<SeldelioUdpClient, ResponseMessage> WaitFor(Drive drive, char msgCode)
        {
            // If nothing arrives within 3 s, SpinUntil just returns, and First then throws
            // InvalidOperationException, which fails the test.
            SpinWait.SpinUntil(() => this.Replies(drive, msgCode).Any(), 3000);
            return this.Replies(drive, msgCode).First();
        }

        private List<Tuple<SeldelioUdpClient, ResponseMessage>> Replies(Drive drive, char msgCode)
        {
            lock (this.received)
            {
                // Null replies are skipped, and MacId must match byte for byte.
                return this.received.Where(r => r.Item2 != null && r.Item2.MsgCode == msgCode && r.Item2.MacId.SequenceEqual(drive.MacId)).ToList();
            }
        }

        private void Manager_UdpMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            lock (this.received)
            {
                // The sender is the client that received the reply, and the tests read the adapter
                // address, mask and name from it.
                this.received.Add(Tuple.Create((SeldelioUdpClient)sender, e.DeviceUdpReply));
            }
        }
    }
}

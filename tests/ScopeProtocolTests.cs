using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Seldelio.DctEthernetComms.DCT;
using Seldelio.DctEthernetComms.Factory;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.ParameterService;
using Seldelio.DctEthernetComms.Protocols.Common;
using Seldelio.DctEthernetComms.Protocols.Http;
using Seldelio.DctEthernetComms.Protocols.Messages;
using Seldelio.DctEthernetComms.Protocols.Transport;
using Seldelio.DctEthernetComms.Scope;
using Xunit;

namespace Seldelio.DctEthernetComms.Tests
{
    /// <summary>
    /// A drive stand-in on 127.0.0.71 for the scope tests.
    /// </summary>
    public class ScopeDriveFixture : IDisposable
    {
        public readonly IPAddress Address = IPAddress.Parse("127.0.0.71");
        private readonly global::DriveStandIn.DriveStandIn drive;

        public ScopeDriveFixture()
        {
            this.drive = new global::DriveStandIn.DriveStandIn(this.Address);
            this.drive.Start();
        }

        public void Dispose()
        {
            this.drive.Dispose();
        }
    }

    public class ScopeProtocolTests : IClassFixture<ScopeDriveFixture>
    {
        /// <summary>
        /// Parameter numbers that SetUpScope uses as channel sources. Tag 17 is the Ramp Up Time
        /// tag that ParameterServiceTests also reads.
        /// </summary>
        private const long RampUpTime = 17;
        private const long SpeedFeedback = 392;

        private readonly IPAddress ip;
        private readonly ProjectArchiveSvcFactory factory = new ProjectArchiveSvcFactory();
        private readonly IDriveParameterServiceProxy proxy;
        private readonly Dictionary<ParameterTagsEnum, long> tags;

        public ScopeProtocolTests(ScopeDriveFixture fixture)
        {
            this.ip = fixture.Address;
            this.proxy = this.factory.CreateDriveParameterServiceProxy();
            // Only the AC30 tag map is fetched, and the DCT theory cases use the same numbers.
            this.tags = this.proxy.GetScopeParameterTags(InverterType.AC30);
        }

        [Fact]
        public void SamplingAndTriggerSettingsAreWrittenToTheDriveAndReadBack()
        {
            var manager = (IScopeSamplingAndTriggerManager1)this.factory.CreateScopeSamplingManager(TestDrive.At(this.ip, InverterType.AC30));

            manager.NoOfChannels = 3;
            manager.SampleNumber = 200;
            manager.TriggerMode = TriggerModeEnum.TRIGGER;
            manager.TriggerLevel = 12.5f;
            manager.TriggerSource = 2;
            manager.TriggerOffset = 10;
            manager.TimeTick = TimeTickEnum.WAV;

            // Every setter has run before the first getter, so a setter that overwrote another
            // setting would fail one of these asserts.
            Assert.Equal(3u, manager.NoOfChannels);
            Assert.Equal(200u, manager.SampleNumber);
            Assert.Equal(TriggerModeEnum.TRIGGER, manager.TriggerMode);
            Assert.Equal(12.5f, manager.TriggerLevel);
            Assert.Equal(2u, manager.TriggerSource);
            Assert.Equal(10u, manager.TriggerOffset);
            Assert.Equal(TimeTickEnum.WAV, manager.TimeTick);
            // With three channels, the trigger source numbers offered are 1 to 3.
            Assert.Equal(new uint[] { 1, 2, 3 }, manager.TriggerSourceNumbers);
        }

        [Fact]
        public void SampleRatesFollowTheTimeTickAndTheStackFrequency()
        {
            var drive = TestDrive.At(this.ip, InverterType.AC30);
            var manager = (IScopeSamplingAndTriggerManager1)this.factory.CreateScopeSamplingManager(drive);
            // Stack frequency is written straight through the proxy, bypassing the manager, before
            // any rate is read.
            this.proxy.SetParameterValue(drive, this.tags[ParameterTagsEnum.StackFrequency], "4");

            manager.TimeTick = TimeTickEnum.WAV;
            // With WAV at a stack frequency of 4, the rates are n/8 ms for n = 1..10. Index 3 is
            // 4/8 = 0.5 ms, and selecting it sets SamplingNumber to 4.
            Assert.Equal(Enumerable.Range(1, 10).Select(n => n / 8M), manager.SampleRatesInMs.Select(r => r.SampleRateInMs));
            manager.SelectedSampleRate = manager.SampleRatesInMs[3];
            Assert.Equal(4u, manager.SamplingNumber);
            Assert.Equal(0.5M, manager.SampleRateInMs);

            manager.TimeTick = TimeTickEnum.T1;
            // Under T1 the rates become n ms. SamplingNumber stays 4, so the rate is 4 ms and the
            // selection is the same index-3 object of the new list.
            Assert.Equal(Enumerable.Range(1, 10).Select(n => (decimal)n), manager.SampleRatesInMs.Select(r => r.SampleRateInMs));
            Assert.Equal(4M, manager.SampleRateInMs);
            Assert.Same(manager.SampleRatesInMs[3], manager.SelectedSampleRate);

            // A stack frequency of 8 halves the WAV rates to n/16, so SamplingNumber 4 gives 4/16
            // = 0.25 ms.
            this.proxy.SetParameterValue(drive, this.tags[ParameterTagsEnum.StackFrequency], "8");
            manager.TimeTick = TimeTickEnum.WAV;
            Assert.Equal(0.25M, manager.SampleRateInMs);
            Assert.Same(manager.SampleRatesInMs[3], manager.SelectedSampleRate);
        }

        [Theory]
        [InlineData(InverterType.AC30)]
        [InlineData(InverterType.DCT)]
        public void OneCaptureDeliversTheParameterValuesThenStops(InverterType driveType)
        {
            var drive = TestDrive.At(this.ip, driveType);
            this.SetUpScope(drive, sampleNumber: 50);

            float[][] records = this.CaptureOnce(drive);

            Assert.Equal(50, records.Length);
            // Column 0 is the time stamp, and with SamplingNumber 1 under T1 neighbouring samples
            // differ by 999 to 1001.
            Assert.All(records.Skip(1).Select((r, i) => r[0] - records[i][0]), step => Assert.InRange(step, 999f, 1001f));
            // Channel 1 samples Ramp Up Time, which SetUpScope sets to 12.5, so every record holds
            // the same value.
            Assert.All(records, r => Assert.Equal(12.5f, r[1]));
            Assert.All(records, r => Assert.InRange(r[2], -100f, 100f));
            // Channel 2, Speed Feedback, must stay within ±100 and take more than one value.
            Assert.True(records.Select(r => r[2]).Distinct().Count() > 1);
        }

        /// <summary>
        /// Record times come from the drive's clock, so a capture started after a pause plots on from
        /// the last one; and the last capture stays in the scope memory, where
        /// DriveScope.DownloadTraceBinary reads it after the capture has ended.
        /// </summary>
        [Fact]
        public void ASecondCaptureFollowsTheFirstAndStaysInTheScopeMemory()
        {
            var drive = TestDrive.At(this.ip, InverterType.AC30);
            this.SetUpScope(drive, sampleNumber: 20);

            float[][] first = this.CaptureOnce(drive);
            float[][] second = this.CaptureOnce(drive);

            // The second capture's first time must exceed the first capture's last (index 19 of 20
            // records), so time does not restart.
            Assert.True(second[0][0] > first[19][0]);
            // The start address and maximum length are read as hex strings and put into the URL
            // unchanged.
            string address = this.proxy.GetParameterValueInfo(drive, this.tags[ParameterTagsEnum.ScopeStartAddrHex]).Value;
            string length = this.proxy.GetParameterValueInfo(drive, this.tags[ParameterTagsEnum.ScopeMaxLengthHex]).Value;
            byte[] trace;
            using (WebClient webClient = HttpFactory.CreateWebClient())
            {
                trace = webClient.DownloadData("http://" + this.ip + "/scope_buffer.bin?addr=" + address + "&len=" + length);
            }
            // The whole downloaded trace is parsed as two channels, and it must equal the second
            // capture's records flattened, so the memory holds the latest capture.
            Assert.Equal(second.SelectMany(r => r), new ScopeBufferMessage(2, trace, 0, trace.Length).Data);
        }

        [Theory]
        [InlineData(InverterType.AC30)]
        [InlineData(InverterType.DCT)]
        public void ScrollingDeliversHalfBuffersUntilStop(InverterType driveType)
        {
            var drive = TestDrive.At(this.ip, driveType);
            // 400 samples are set, and each scrolling message carries 200 records (see the count
            // check below), half the buffer.
            this.SetUpScope(drive, sampleNumber: 400);
            var protocol = CreateProtocol(driveType, this.proxy);
            var messages = new ConcurrentQueue<IScopeBufferMessage>();
            var stopped = new ManualResetEventSlim();
            protocol.OnMessage += (sender, message) => messages.Enqueue((IScopeBufferMessage)message);
            protocol.ScopeCaptureStopped += (sender, e) => stopped.Set();

            protocol.Start(drive, TriggerModeEnum.SCROLLING, 2);
            var clock = Stopwatch.StartNew();
            // Polls every 10 ms for up to 5 s until three buffers have arrived.
            while (messages.Count < 3 && clock.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            Assert.True(protocol.ScopeCapturing);
            protocol.Stop();

            // This is checked with no wait after Stop, so ScopeCaptureStopped must already have
            // been raised when Stop returns.
            Assert.True(stopped.IsSet);
            Assert.False(protocol.ScopeCapturing);
            Assert.Equal("0", this.proxy.GetParameterValueInfo(drive, this.tags[ParameterTagsEnum.Enable]).Value);
            int delivered = messages.Count;
            Assert.True(delivered >= 3);
            // The 150 ms pause lets any late buffer arrive; the count must not change after Stop.
            Thread.Sleep(150);
            Assert.Equal(delivered, messages.Count);
            float[][] records = messages.SelectMany(Records).ToArray();
            // Each delivered message adds 200 records: 400 samples halved.
            Assert.Equal(delivered * 200, records.Length);
            Assert.All(records, r => Assert.Equal(12.5f, r[1]));
            // Times strictly increase across all buffers in queue order, so buffers neither
            // overlap nor arrive out of order.
            Assert.True(records.Zip(records.Skip(1), (a, b) => b[0] > a[0]).All(later => later));
        }

        [Fact]
        public void WebSocketCaptureStopsWhenTheDriveGoesAway()
        {
            var standIn = new global::DriveStandIn.DriveStandIn(IPAddress.Parse("127.0.0.72"));
            standIn.Start();
            var drive = TestDrive.At(IPAddress.Parse("127.0.0.72"), InverterType.AC30);
            this.SetUpScope(drive, sampleNumber: 100);
            var protocol = CreateProtocol(InverterType.AC30, this.proxy);
            var stopped = new ManualResetEventSlim();
            protocol.ScopeCaptureStopped += (sender, e) => stopped.Set();
            protocol.Start(drive, TriggerModeEnum.SCROLLING, 2);
            Assert.True(protocol.ScopeCapturing);

            // Removing the drive mid-capture must raise ScopeCaptureStopped within 3 s and clear
            // ScopeCapturing.
            standIn.Dispose();

            Assert.True(stopped.Wait(3000));
            Assert.False(protocol.ScopeCapturing);
        }

        /// <summary>
        /// Protocol and transport as ProjectArchiveSvcFactory.CreateDriveScope picks them.
        /// </summary>
        private static IScopeProtocol CreateProtocol(InverterType driveType, IDriveParameterServiceProxy proxy)
        {
            // AC30 and T21X drives use the WebSocket protocol, and every other type uses HTTP.
            if (driveType == InverterType.AC30 || driveType == InverterType.T21X)
            {
                return new ScopeProtocolWebSocket(new WebSocketTransport(), proxy);
            }
            return new ScopeProtocolHttp(new HttpTransport(), proxy);
        }

        /// <summary>
        /// One ON_START capture of two channels through the drive type's protocol; its records.
        /// </summary>
        private float[][] CaptureOnce(ISimpleDriveInfo5 drive)
        {
            var protocol = CreateProtocol(drive.DriveType, this.proxy);
            var messages = new ConcurrentQueue<IScopeBufferMessage>();
            var stopped = new ManualResetEventSlim();
            protocol.OnMessage += (sender, message) => messages.Enqueue((IScopeBufferMessage)message);
            protocol.ScopeCaptureStopped += (sender, e) => stopped.Set();

            protocol.Start(drive, TriggerModeEnum.ON_START, 2);

            Assert.True(stopped.Wait(5000));
            Assert.False(protocol.ScopeCapturing);
            // An ON_START capture must deliver exactly one buffer; Assert.Single fails on zero or
            // several.
            IScopeBufferMessage buffer = Assert.Single(messages);
            Assert.Equal(2, buffer.ChannelCount);
            return Records(buffer);
        }

        private static float[][] Records(IScopeBufferMessage buffer)
        {
            // Each record has ChannelCount + 1 floats. With 2 channels, 150 floats give 50 records
            // of 3, and integer division drops any partial record at the end.
            int length = buffer.ChannelCount + 1;
            return Enumerable.Range(0, buffer.Data.Length / length).Select(i => buffer.Data.Skip(i * length).Take(length).ToArray()).ToArray();
        }

        /// <summary>
        /// Two channels sampled every 1 ms: channel 1 on Ramp Up Time (12.5), channel 2 on Speed
        /// Feedback, which moves with time; the addresses are written as ScopeChannelManager writes
        /// them.
        /// </summary>
        private void SetUpScope(ISimpleDriveInfo5 drive, uint sampleNumber)
        {
            var manager = (IScopeSamplingAndTriggerManager1)this.factory.CreateScopeSamplingManager(drive);
            manager.NoOfChannels = 2;
            manager.SampleNumber = sampleNumber;
            manager.TimeTick = TimeTickEnum.T1;
            // Under T1, SamplingNumber n gives n ms per sample (see the sample-rate test), so 1
            // gives 1 ms.
            manager.SamplingNumber = 1;
            this.proxy.SetParameterValue(drive, RampUpTime, "12.5");
            // Channel addresses sit at ChannelAddress + 2 and + 3 and are written in hex: tag 17
            // becomes "11" and tag 392 becomes "188".
            this.proxy.SetParameterValue(drive, this.tags[ParameterTagsEnum.ChannelAddress] + 2, RampUpTime.ToString("X"));
            this.proxy.SetParameterValue(drive, this.tags[ParameterTagsEnum.ChannelAddress] + 3, SpeedFeedback.ToString("X"));
        }
    }
}

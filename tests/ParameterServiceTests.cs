using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Seldelio.DctEthernetComms.Factory;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.ParameterService;
using Seldelio.DctEthernetComms.Scope;
using Xunit;

namespace Seldelio.DctEthernetComms.Tests
{
    /// <summary>
    /// A drive stand-in on 127.0.0.33 for the parameter tests.
    /// </summary>
    public class ParameterDriveFixture : IDisposable
    {
        public readonly IPAddress Address = IPAddress.Parse("127.0.0.33");
        private readonly global::DriveStandIn.DriveStandIn drive;

        public ParameterDriveFixture()
        {
            // global:: makes the name resolve from the root namespace rather than from inside
            // Seldelio.DctEthernetComms.
            this.drive = new global::DriveStandIn.DriveStandIn(this.Address);
            this.drive.Start();
        }

        public void Dispose()
        {
            this.drive.Dispose();
        }
    }

    public class ParameterServiceTests : IClassFixture<ParameterDriveFixture>
    {
        private readonly IPAddress ip;
        private readonly ProjectArchiveSvcFactory factory = new ProjectArchiveSvcFactory();
        private readonly IDriveParameterService4 service;

        public ParameterServiceTests(ParameterDriveFixture fixture)
        {
            this.ip = fixture.Address;
            // The cast throws InvalidCastException if the factory's object does not implement
            // IDriveParameterService4.
            this.service = (IDriveParameterService4)this.factory.CreateDriveParameterService();
        }

        [Fact]
        public void ValueWrittenIsReadBack()
        {
            this.service.SetParameterValue(this.ip, 17, "12.5");
            // "12.5" comes back as "12.500000", so the test expects the drive's formatting, not
            // the text that was written.
            Assert.Equal("12.500000", this.service.GetParameterValue(this.ip, 17));
        }

        [Fact]
        public void NamesUnitsAndTypesOfSeveralTags()
        {
            // The tags are asked for out of numeric order, so the following asserts check that
            // names, units, types and PNO come back in request order.
            var infos = this.service.GetParameterNameInfos(this.ip, new List<long> { 17, 40, 3007, 393 }).ParameterList;

            Assert.Equal(new[] { "Ramp Up Time", "Control Strategy", "No Of Channels", "Motor Current" }, infos.Select(p => p.Name));
            Assert.Equal(new[] { "s", "", "", "A" }, infos.Select(p => p.Units));
            Assert.Equal(new[] { "REAL", "ENUM", "USINT", "REAL" }, infos.Select(p => p.Type));
            Assert.Equal(new long[] { 17, 40, 3007, 393 }, infos.Select(p => p.PNO));
            // Control Strategy, tag 40 of type ENUM, carries three enum values.
            Assert.Equal(3, infos[1].EnumValues.Count);
        }

        [Fact]
        public void BatchOfMoreThanFiftyValuesKeepsTheOrderOfTheTags()
        {
            // Range(3000, 61) gives tags 3000 to 3060, so list index i holds tag 3000 + i. For
            // example, index 7 is tag 3007 and index 40 is tag 3040.
            List<long> tags = Enumerable.Range(3000, 61).Select(t => (long)t).ToList();

            var values = this.service.GetParameterValueInfos(this.ip, tags).ParameterList;

            Assert.Equal(61, values.Count);
            Assert.Equal("4", values[7].Value);
            Assert.Equal("4.000000", values[40].Value);
            // Tag 3018 is invalid but keeps its slot, so the entries after it do not shift.
            Assert.False(values[18].ValidTag);
            // Index 10 is tag 3010, which reads as the enum text "T1" rather than a number.
            Assert.Equal("T1", values[10].Value);
        }

        [Fact]
        public void BatchFromAnAddressWithNoDriveGivesInvalidEntries()
        {
            var values = this.service.GetParameterValueInfos(IPAddress.Parse("127.0.0.34"), new List<long> { 17, 40 }).ParameterList;

            Assert.Equal(new long[] { 17, 40 }, values.Select(p => p.PNO));
            Assert.All(values, p => Assert.False(p.ValidTag));
        }

        [Fact]
        public void EnumParameterInEnglish()
        {
            this.service.SetParameterValue(this.ip, 40, "0");

            Assert.Equal("U/F", this.service.GetParameterValue(this.ip, 40));
            // After "0" is written, the plain read gives the label "U/F" and the English call
            // gives "VOLTS/HZ".
            Assert.Equal("VOLTS/HZ", this.service.GetEnumParameterValueInEnglish(this.ip, 40));
        }

        [Fact]
        public void MenusBecomeAnXmlTree()
        {
            XmlDocument menus = this.service.GetDriveMenus(this.ip);

            // Submenus are nested menu elements keyed by their name attribute, and parameters are
            // leaf elements carrying pno, name and type.
            var rampUp = (XmlElement)menus.SelectSingleNode("/menu/menu[@name='Setup']/menu[@name='Ramps']/parameter[@pno='17']");
            Assert.Equal("Ramp Up Time", rampUp.GetAttribute("name"));
            Assert.Equal("0", rampUp.GetAttribute("type"));
            // LastChild is the root menu element, and its children are the top-level menus in
            // drive order.
            Assert.Equal(new[] { "Setup", "Monitor", "Communications", "Scope" },
                menus.LastChild.ChildNodes.Cast<XmlElement>().Select(m => m.GetAttribute("name")));
        }

        [Fact]
        public void UnknownTagGivesAnInvalidEntry()
        {
            // Tag 3999 is unknown, and both lookups return an entry with ValidTag false instead of
            // throwing.
            Assert.False(((IParameterNameInfo1)this.service.GetParameterNameInfo(this.ip, 3999)).ValidTag);
            Assert.False(((IParameterValueInfo1)this.service.GetParameterValueInfo(this.ip, 3999)).ValidTag);
        }

        [Fact]
        public void WebServerEnabledFollowsWebAccess()
        {
            var proxy = this.factory.CreateDriveParameterServiceProxy();
            ISimpleDriveInfo5 drive = TestDrive.At(this.ip, InverterType.AC30);

            // Writing "2" to tag 3042 reports the web server enabled, and writing "1" reports it
            // disabled.
            proxy.SetParameterValue(drive, 3042, "2");
            Assert.True(proxy.IsWebServerEnabled(drive));
            proxy.SetParameterValue(drive, 3042, "1");
            Assert.False(proxy.IsWebServerEnabled(drive));
        }

        [Fact]
        public void ScopeSettingsReadThroughTheProxyTags()
        {
            var sampling = this.factory.CreateScopeSamplingManager(TestDrive.At(this.ip, InverterType.AC30));

            // The four channels agree with tag 3007 reading "4", and T1 agrees with tag 3010
            // reading "T1", in the batch test.
            Assert.Equal(4u, sampling.NoOfChannels);
            Assert.Equal(4M, sampling.StackFrequencykHz);
            Assert.Equal(TriggerModeEnum.SCROLLING, sampling.TriggerMode);
            Assert.Equal(TimeTickEnum.T1, sampling.TimeTick);
            Assert.Equal(TriggerDirectionEnum.RISING, sampling.TriggerDirection);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml;
using Seldelio.DctEthernetComms.Common;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Properties;
using Seldelio.DctEthernetComms.Protocols.Common;

namespace Seldelio.DctEthernetComms.Scope
{
    //This class combines Data coming from the Drive via a scope protocol with display data in the form of ChartDataObjects
    public class DriveScope : IDriveScope5
    {

        #region Ethernet Scope1

        /// <summary>
        /// Always null here; per-capture data is held in ChartDataCollection instead.
        /// </summary>
        public IEnumerable<IEnumerable<IChartDataObject>> AllChartDataCapturesCollection { get => null; }

        //List of the chart display data.  one per captured channel
        public List<List<IChartDataObject>> ChartDataCollection { get; } = new List<List<IChartDataObject>>();

        /// <summary>
        /// Setting the count also rebuilds CurrentScopeChannels and raises ScopeChannelsChanged, so
        /// the channel list follows the new count.
        /// </summary>
        public uint ChannelCount
        {
            get => scopeSamplingAndTriggerManager.NoOfChannels;
            set
            {
                scopeSamplingAndTriggerManager.NoOfChannels = value;
                UpdateScopeChannelsFromDrive();
            }
        }
        //Scope channels is the same as ChannelCollection, but available on other drives
        public List<IScopeChannel> CurrentScopeChannels { get; } = new List<IScopeChannel>();

        /// <summary>
        /// The channels of CurrentScopeChannels, in a new collection on each read.
        /// </summary>
        public ObservableCollection<IScopeChannel> ChannelCollection => new ObservableCollection<IScopeChannel>(CurrentScopeChannels);

        public event EventHandler DataCaptured;

        public XmlDocument DriveMenus => parameterSvc.GetDriveMenus(drive);

        //String representing the interval time for sampling based on the Ethernet Scope Message received from the Drive
        public string FetchInterval { get; private set; }

        /// <summary>
        /// Both flags read a parameter on each access and are true only when its value is exactly
        /// "1".
        /// </summary>
        public bool HalfBufferFull => GetParameterBoolValue(drive, tags[ParameterTagsEnum.HalfBufferFull]);

        public bool IsPTPLocked => GetParameterBoolValue(drive, tags[ParameterTagsEnum.PTPLocked]);

        public IPAddress ParentDriveIpAddress => drive.IpAddress;

        public string ParentDriveName => drive.DriveName;

        public uint SampleNumber
        {
            get => scopeSamplingAndTriggerManager.SampleNumber;
            set => scopeSamplingAndTriggerManager.SampleNumber = value;
        }

        public string SampleRateInMilliSeconds => "(" + scopeSamplingAndTriggerManager.SampleRateInMs.ToString("N3") + "ms)";

        public List<SampleRate> SampleRatesInMs => scopeSamplingAndTriggerManager.SampleRatesInMs;

        public uint SamplingNumber
        {
            get => scopeSamplingAndTriggerManager.SamplingNumber;
            set => scopeSamplingAndTriggerManager.SamplingNumber = value;
        }

        /// <summary>
        /// Created on first use and then reused, so saved setups selected through it stay
        /// available.
        /// </summary>
        public ISaveScopeDataManager SaveScopeDataManager
        {
            get
            {
                if (saveScopeDataManager == null)
                {
                    saveScopeDataManager = new SaveScopeManager();
                }
                return saveScopeDataManager;
            }
        }

        public byte[] ScopeBytes { get; private set; }

        public event EventHandler ScopeCaptureStarted;

        public bool ScopeCapturing => scopeProtocol.ScopeCapturing;

        public event EventHandler ScopeCaptureStopped;

        public uint ScopeId { get; set; }

        public event EventHandler ScopeChannelsChanged;

        public SampleRate SelectedSampleRate
        {
            get => scopeSamplingAndTriggerManager.SelectedSampleRate;
            set => scopeSamplingAndTriggerManager.SelectedSampleRate = value;
        }

        //Whether to display scrolling mode on graph
        public bool ShowScrollingMode { get; private set; }

        public bool SingleCapture { get; set; } = true;

        public decimal StackFrequencykHz => scopeSamplingAndTriggerManager.StackFrequencykHz;

        public TimeSpan TimeBaseStart { get; set; }

        public TimeSpan TimeBaseResolution { get; set; }

        public TimeTickEnum TimeTick
        {
            get => scopeSamplingAndTriggerManager.TimeTick;
            set => scopeSamplingAndTriggerManager.TimeTick = value;
        }


        public TriggerDirectionEnum TriggerDirection
        {
            get => scopeSamplingAndTriggerManager.TriggerDirection;
            set => scopeSamplingAndTriggerManager.TriggerDirection = value;
        }

        public float TriggerLevel
        {
            get => scopeSamplingAndTriggerManager.TriggerLevel;
            set => scopeSamplingAndTriggerManager.TriggerLevel = value;
        }

        public uint TriggerOffset
        {
            get => scopeSamplingAndTriggerManager.TriggerOffset;
            set => scopeSamplingAndTriggerManager.TriggerOffset = value;
        }

        /// <summary>
        /// While capturing, the last value read before the capture is returned rather than asking
        /// the manager again, so the mode stays fixed for a running capture.
        /// </summary>
        public TriggerModeEnum TriggerMode
        {
            get
            {
                if (!ScopeCapturing)
                {
                    triggerMode = scopeSamplingAndTriggerManager.TriggerMode;
                }
                return triggerMode;
            }
            set => scopeSamplingAndTriggerManager.TriggerMode = value;
        }

        public uint TriggerSource
        {
            get => scopeSamplingAndTriggerManager.TriggerSource;
            set => scopeSamplingAndTriggerManager.TriggerSource = value;
        }

        public List<uint> TriggerSourceNumbers => scopeSamplingAndTriggerManager.TriggerSourceNumbers;

        public bool WebServerEnabled => parameterSvc.IsWebServerEnabled(drive);

        public bool UseFastSampleRate
        {
            get => scopeSamplingAndTriggerManager.UseFastSampleRate;
            set => scopeSamplingAndTriggerManager.UseFastSampleRate = value;
        }

        private Dictionary<ParameterTagsEnum, long> tags;
        private IDriveParameterServiceProxy parameterSvc;
        private IScopeSamplingAndTriggerManager1 scopeSamplingAndTriggerManager;
        private IScopeChannelManager scopeChannelManager;
        private SaveScopeManager saveScopeDataManager;
        private uint numberOfChannels;
        private TriggerModeEnum triggerMode;
        private ISimpleDriveInfo5 drive;
        private IScopeProtocol scopeProtocol;

        /// <summary>
        /// Order matters: protocol events are hooked and tags loaded before the channels are built
        /// from the drive, and the channel addresses are set only after the channels exist.
        /// </summary>
        public DriveScope(uint scopeId, ISimpleDriveInfo5 drive, IDriveParameterServiceProxy parameterSvc, IScopeSamplingAndTriggerManager1 scopeSamplingManager, IScopeChannelManager scopeChannelManager, IScopeProtocol scopeProtocol)
        {
            ScopeId = scopeId;
            // Writes a shared static, so the most recently created scope replaces the drive seen
            // by anything reading Global.TheDriveInfo.
            Global.TheDriveInfo = drive;
            this.drive = drive;
            this.parameterSvc = parameterSvc;
            scopeSamplingAndTriggerManager = scopeSamplingManager;
            this.scopeChannelManager = scopeChannelManager;
            this.scopeProtocol = scopeProtocol;
            this.scopeProtocol.OnMessage += ScopeProtocol_OnMessage;
            this.scopeProtocol.ScopeCaptureStarted += ScopeProtocol_ScopeCaptureStarted;
            this.scopeProtocol.ScopeCaptureStopped += ScopeProtocol_ScopeCaptureStopped;
            tags = this.parameterSvc.GetScopeParameterTags(drive.DriveType);
            UpdateScopeChannelsFromDrive();
            scopeChannelManager.SetScopeChannelsToADDRESS_OSC();
            ShowScrollingMode = true;
        }

        /// <summary>
        /// Event routing for Protocol event
        /// </summary>
        private void ScopeProtocol_ScopeCaptureStopped(object sender, EventArgs e)
        {
            ScopeCaptureStopped?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Event routing for Protocol event
        /// </summary>
        private void ScopeProtocol_ScopeCaptureStarted(object sender, EventArgs e)
        {
            ScopeCaptureStarted?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Event fired whenever a new Ethernet Scope packet is received
        /// </summary>
        private void ScopeProtocol_OnMessage(object sender, IMessage e)
        {
            //clear out the previous data
            ClearScopeData();
            //cast the message to IScopeBufferMessage - a message containing a data collection
            //there will be an interval, the number of sampling points and the data itself
            IScopeBufferMessage ethernetScopeMessage = e as IScopeBufferMessage;
            //length parameter includes an extra element needed for the time component
            int length = ethernetScopeMessage.ChannelCount + 1;
            //add the data and associated time to an internal list of ChartDataObjects, used to update the scope display
            for (int i = 0; i < ethernetScopeMessage.Data.Length; i += length)
            {
                // Each record starts with a time value followed by one value per channel; the time
                // is multiplied by 10 to get ticks of 100 ns, so a time of 250 becomes 2500 ticks,
                // which is 250 µs.
                TimeSpan time = TimeSpan.FromTicks(10 * (long)ethernetScopeMessage.Data[i]);
                // Channel j in the record maps to list j-1, so ChartDataCollection and
                // CurrentScopeChannels must hold at least ChannelCount entries before a message
                // arrives.
                for (int j = 1; j <= ethernetScopeMessage.ChannelCount; j++)
                {
                    // Values are converted to float, so large integer values can lose precision.
                    float value = ethernetScopeMessage.Data[i + j];
                    if (((IScopeChannel2)CurrentScopeChannels[j - 1]).ParameterType.ToLower() == "time")
                    {
                        //retaining this condition as it may be used on some other variable types - otherwise it is not used as time is now measured from drive in milliseconds
                        value /= 1000;
                    }
                    // A trailing partial record with fewer than ChannelCount+1 values would index
                    // past the end of Data.
                    ChartDataCollection[j - 1].Add(new ChartDataObject() { Value = value, TimeStamp = time });
                }
            }

            DataCaptured?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Reads the drive's whole scope buffer, ScopeMaxLengthHex bytes from ScopeStartAddrHex, on
        /// the HTTP path that ScopeProtocolHttp reads its buffers from, and keeps the bytes in
        /// ScopeBytes as well.
        /// </summary>
        public byte[] DownloadTraceBinary(IPAddress ipaddress)
        {
            string address = parameterSvc.GetParameterValueInfo(drive, tags[ParameterTagsEnum.ScopeStartAddrHex]).Value;
            string length = parameterSvc.GetParameterValueInfo(drive, tags[ParameterTagsEnum.ScopeMaxLengthHex]).Value;
            using (WebClient webClient = HttpFactory.CreateWebClient())
            {
                ScopeBytes = webClient.DownloadData("http://" + ipaddress + "/scope_buffer.bin?addr=" + address + "&len=" + length);
            }
            return ScopeBytes;
        }

        //read the data from a previously saved file
        public IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName)
        {
            IEnumerable<IEnumerable<IChartDataObject>> res = null;
            // The channel setup stored with the data is applied before returning, so the data
            // lines up with matching channels.
            var scopeChannels = SaveScopeDataManager.ReadScopeDataFromFile(out res, out scopeDataFileName);
            UpdateChannelSetup(scopeChannels.ToList());
            return res;
        }

        /// <summary>
        /// Any failure while applying the selected setup is swallowed and leaves the current
        /// channels as they are.
        /// </summary>
        public void ReadChannelSetupFromFile()
        {
            try
            {
                //read saved chanel setup from SaveScopeManger
                ISaveChannelSetup channelSetup = SaveScopeDataManager.SelectedSavedChannelSetup;
                if (channelSetup != null)
                {
                    UpdateChannelSetup(channelSetup.ScopeChannelList);
                }
            }
            catch { }
        }

        /// <summary>
        /// Save scope data to file
        /// </summary>
        public void SaveScopeDataToFile()
        {
        }

        public void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues)
        {
            ((ISaveScopeDataManager1)SaveScopeDataManager).SaveScopeData(xValues, yValues, CurrentScopeChannels.ToList());
        }

        public void SaveChannelSetupToFile(string channelSetupName)
        {
            SaveScopeDataManager.SaveChannelSetupToFile(CurrentScopeChannels.ToList(), channelSetupName);
        }

        //setting the ChannelCollection on a singleDrive scope will map in any changes made
        public void SetChannel(uint channelNo, long parameterTag, string parameterName)
        {
            // The sender of ScopeChannelsChanged is the changed channel, not this scope as in the
            // other raises.
            IScopeChannel scopeChannel =
                scopeChannelManager.SetChannel(CurrentScopeChannels, channelNo, parameterTag);
            ScopeChannelsChanged?.Invoke(scopeChannel, new EventArgs());
        }

        public void StartCapture()
        {
            // The lists are rebuilt to match ChannelCount before the protocol starts, so incoming
            // messages find one list per channel.
            ClearAndInitializeChannelData();
            //TriggerMode should be set before WriteTriggerEvent and triggerLevel as it triggers a capture
            scopeProtocol.Start(drive, TriggerMode, (int)ChannelCount);
        }

        public void StopCapture()
        {
            scopeProtocol.Stop();
        }

        /// <summary>
        /// for each capture remove old pointsvalue/collection.
        /// Get's invoked before next capture.
        /// </summary>
        private void ClearAndInitializeChannelData()
        {
            // ChannelCount is copied once so the loop below builds exactly that many empty lists
            // even if the count changes meanwhile.
            numberOfChannels = ChannelCount;
            foreach (List<IChartDataObject> l in ChartDataCollection)
            {
                l.Clear();
            }
            ChartDataCollection.Clear();
            for (int i = 0; i < numberOfChannels; i++)
            {
                ChartDataCollection.Add(new List<IChartDataObject>());
            }
        }

        /// <summary>
        /// Only empties the lists and keeps their number, so each message replaces the previous one
        /// instead of adding to it.
        /// </summary>
        private void ClearScopeData()
        {
            foreach (List<IChartDataObject> l in ChartDataCollection)
            {
                l.Clear();
            }
        }

        /// <summary>
        /// Any value other than "1", including "0" or an empty string, reads as false.
        /// </summary>
        private bool GetParameterBoolValue(ISimpleDriveInfo5 drive, long tag)
        {
            IParameterValueInfo value = parameterSvc.GetParameterValueInfo(drive, tag);
            return value.Value == "1";
        }

        private string GetParameterEnumValue(ISimpleDriveInfo5 drive, long tag)
        {
            IParameterValueInfo value = parameterSvc.GetEnumParameterValueInfoInEnglish(drive, tag);
            return value.Value;
        }

        private void SetParameterBoolValue(ISimpleDriveInfo5 drive, long tag, bool value)
        {
            parameterSvc.SetParameterValue(drive, tag, value ? "1" : "0");
        }

        /// <summary>
        /// ChannelCount is set first, which rebuilds the channel list for the new count; only then
        /// are the loaded settings copied onto it.
        /// </summary>
        private void UpdateChannelSetup(List<IScopeChannel2> scopeChannels)
        {
            ChannelCount = (uint)scopeChannels.Count();
            scopeChannelManager.UpdateChannelSetup(CurrentScopeChannels, scopeChannels);
            ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }

        //updates the channel data (which can be different for drive families) based on the number of channels, but also overwrites parameter names when reading from file. 
        private void UpdateScopeChannelsFromDrive()
        {
            scopeChannelManager.UpdateScopeChannelsFromDrive(CurrentScopeChannels, ChannelCount);
            ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// The protocol handlers are removed before disposing so no late message reaches this
        /// object.
        /// </summary>
        public void Dispose()
        {
            if (scopeProtocol != null)
            {
                scopeProtocol.OnMessage -= this.ScopeProtocol_OnMessage;
                scopeProtocol.ScopeCaptureStarted -= this.ScopeProtocol_ScopeCaptureStarted;
                scopeProtocol.ScopeCaptureStopped -= this.ScopeProtocol_ScopeCaptureStopped;
                (scopeProtocol as IDisposable).Dispose();
            }
        }

        #endregion
    }
}

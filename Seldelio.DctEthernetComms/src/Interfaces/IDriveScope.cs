using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Xml;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Base scope contract; each numbered interface below only adds members, so older consumers
    /// keep working.
    /// </summary>
    public interface IDriveScope : IDisposable
    {
        /// <summary>
        /// Returns the raw trace bytes as they arrive from the drive, with no parsing.
        /// </summary>
        byte[] DownloadTraceBinary(IPAddress ipaddress);
    }

    public interface IDriveScope1 : IDriveScope
    {
        event EventHandler DataCaptured;
        event EventHandler ScopeCaptureStarted;
        event EventHandler ScopeCaptureStopped;
        event EventHandler ScopeChannelsChanged;

        IPAddress ParentDriveIpAddress { get; }
        string ParentDriveName { get; }
        XmlDocument DriveMenus { get; }
        
        /// <summary>
        /// ChannelCount sets how many inner lists ChartDataCollection holds, one list per channel.
        /// </summary>
        uint ChannelCount { get; set; } 
        uint SampleNumber { get; set; }
        /// <summary>
        /// Comes back as a string for display; IDriveScope5 exposes the numeric SampleRate list.
        /// </summary>
        string SampleRateInMilliSeconds { get; }
        uint SamplingNumber { get; set; }
        uint ScopeId { get; set; }             
        /// <summary>
        /// Reports whether scrolling mode may be offered for this drive; it is separate from
        /// TriggerMode.SCROLLING.
        /// </summary>
        bool ShowScrollingMode { get; }   
        TimeSpan TimeBaseResolution { get; set; }        
        TimeSpan TimeBaseStart { get; set; }
        TriggerModeEnum TriggerMode { get; set; }
        uint TriggerSource { get; set; }
        TimeTickEnum TimeTick { get; set; }
        TriggerDirectionEnum TriggerDirection { get; set; }
        float TriggerLevel { get; set; }
        uint TriggerOffset { get; set; }

        /// <summary>
        /// Outer list is per channel and inner list is per sample, following the channel order in
        /// ChannelCollection.
        /// </summary>
        List<List<IChartDataObject>> ChartDataCollection { get; }
        ObservableCollection<IScopeChannel> ChannelCollection { get; }
        
        bool ScopeCapturing { get; }

        /// <summary>
        /// true if webserver enabled for the drive.
        /// </summary>
        bool WebServerEnabled { get; }

        /// <summary>
        /// true if the drive is PTP locked.
        /// </summary>
        bool IsPTPLocked { get; }

        void StartCapture();        
        void StopCapture();

        /// <summary>
        /// Returns a list of available trigger source numbers.
        /// </summary>
        List<uint> TriggerSourceNumbers { get; }

        /// <summary>
        /// Sets a channel  by its number. Scope channels contain the parameter
        /// and an index for display and ease of use.
        /// </summary>
        /// <param name="channelNo"></param>
        /// <param name="parameterTag"></param>
        void SetChannel(uint channelNo, long parameterTag, string parameterName);

        /// <summary>
        /// Flag to use fast sample rate on AFE drives and legacy sample rate on EIP/PN
        /// </summary>
        bool UseFastSampleRate { get; set; }
    }

    public interface IDriveScope2 : IDriveScope1, IDriveScope
    {
        /// <summary>
        /// Marked Obsolete with error set to true, so any use fails to compile; the member stays
        /// only so the interface shape does not change.
        /// </summary>
        [Obsolete("This property was previously used to save scope data but is no longer populated due to resource constraints", true)]
        IEnumerable<IEnumerable<IChartDataObject>> AllChartDataCapturesCollection { get; }
        
        /// <summary>
        /// Reads scope channels setup from file. Overwrites existing scope channels.
        /// </summary>
        void ReadChannelSetupFromFile();

        /// <summary>
        /// Saves scope channels setup to file.
        /// </summary>
        /// <param name="channelSetupName">The channel setup name.</param>
        void SaveChannelSetupToFile(string channelSetupName);

        /// <summary>
        /// Saves all of the scope channels data to the specified directory.
        /// </summary>
        void SaveScopeDataToFile();

        /// <summary>
        /// Reads the scope data from file and creates a new chart data collection from the data contained in the file.
        /// </summary>
        /// <param name="scopeDataFileName">Scope data file name.</param>
        /// <returns>An enumerable Chart Data Object</returns>
        IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName);

        /// <summary>
        /// Gets the save scope data manager.
        /// </summary>
        ISaveScopeDataManager SaveScopeDataManager { get; }
    }

    public interface IDriveScope3 : IDriveScope2, IDriveScope1, IDriveScope
    {
        /// <summary>
        /// Saves values already on the chart; the x and y enumerables are paired per channel, so
        /// they must have the same count.
        /// </summary>
        void SaveScopeDataToFile(IEnumerable<System.Collections.IList> xValues, IEnumerable<System.Collections.IList> yValues);    
    }

    public interface IDriveScope4 : IDriveScope3, IDriveScope2, IDriveScope1, IDriveScope
    {
        List<IScopeChannel> CurrentScopeChannels { get; }
    }

    public interface IDriveScope5 : IDriveScope4, IDriveScope3, IDriveScope2, IDriveScope1, IDriveScope
    {
        /// <summary>
        /// Returns a list of sampling rates available for selected stack frequency.
        /// </summary>
        /// <value>List of sampling rates.</value>
        List<SampleRate> SampleRatesInMs { get; }

        /// <summary>
        /// Returns the selected sampling rate.
        /// </summary>
        SampleRate SelectedSampleRate { get; set; }
        /// <summary>
        /// Stack frequency in kHz; SampleRatesInMs depends on it.
        /// </summary>
        decimal StackFrequencykHz { get; }
    }


    /// <summary>
    /// Collects samples per channel; channelIndex picks which channel series a point goes into.
    /// </summary>
    public interface IDriveScopeFrameMgr
    {
        void Add(int channelIndex, IChartDataObject chartDataObject);
    }

    /// <summary>
    /// Keys for the version-specific tag lookup; ERROR marks a failed or unknown lookup.
    /// </summary>
    public enum ParameterTagsEnum
    {
        StackFrequency,
        Channel,
        ChannelAddress,
        DataPointsCaptured,
        Enable,
        HalfBufferFull,
        Hold,
        Mode,
        NoOfChannels,
        SampleNumbers,
        SamplingNumber,
        ScopeMaxLengthHex,
        ScopeOffsetHex,
        ScopeStartAddrHex,
        ScopeStatus,
        TimeTick,
        Transferring,
        TriggerDirection,
        TriggerLevel,
        TriggerOffset,
        TriggerSource,
        SDCardReady,
        WebAccess,
        PTPLocked,
        ArchiveFlags,
        ERROR
    };

    /// <summary>
    /// Time base source written to the drive's TimeTick parameter.
    /// </summary>
    public enum TimeTickEnum
    {
        WAV,
        T1,
        Wav = WAV,
        Stack = T1
    };

    public enum TriggerDirectionEnum
    {
        RISING,
        FALLING,
        Rising = RISING
    };

    /// <summary>
    /// SCROLLING runs continuously; the other modes capture a single frame.
    /// </summary>
    public enum TriggerModeEnum
    {
        ON_START,
        ON_STOP,
        TRIGGER,
        AUTO,
        SCROLLING,
        Normal = ON_START,
        Single = ON_STOP,
        Edge = TRIGGER,
        Auto = AUTO,
        Roll = SCROLLING,
        SnapShot
    };
}

/*
 * Holds a scope's sampling and trigger settings: sample and sampling numbers, channel count, time
 * tick, and trigger mode, direction, level, offset and source. It also gives read-only values for
 * the sample rate in ms, the stack frequency in kHz and the available trigger source numbers.
 * Version 1 adds a list of SampleRate choices and the selected one.
 */
using System.Collections.Generic;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IScopeSamplingAndTriggerManager
    {
        uint SampleNumber { get; set; }
        uint SamplingNumber { get; set; }
        decimal SampleRateInMs { get; }
        decimal StackFrequencykHz { get; }
        TimeTickEnum TimeTick { get; set; }
        TriggerModeEnum TriggerMode { get; set; }
        TriggerDirectionEnum TriggerDirection { get; set; }
        float TriggerLevel { get; set; }
        uint TriggerOffset { get; set; }
        uint TriggerSource { get; set; }
        List<uint> TriggerSourceNumbers { get; }
        uint NoOfChannels { get; set; }
        /// <summary>
        /// Flag to use fast sample rate on AFE drives and legacy sample rate on EIP/PN
        /// </summary>
        bool UseFastSampleRate { get; set; }
    }

    public interface IScopeSamplingAndTriggerManager1 : IScopeSamplingAndTriggerManager
    {
        List<SampleRate> SampleRatesInMs { get; }
        SampleRate SelectedSampleRate { get; set; }
    }
}

/*
 * Exposes a drive's scope sampling and trigger settings as properties that read or write drive
 * parameters on each access, through the tag table fetched for the drive type. Only
 * SampleRateInMs, the selected rate, the rate list, the fast-rate flag and the trigger source list
 * are held locally. Setters for channel count, time tick, trigger mode, selected rate and the
 * fast-rate flag each call CalculateSampleRate. That method recomputes SampleRateInMs from the
 * drive's sampling number, time tick and stack frequency, then matches the result against the rate
 * list. Construction writes a sample number of 4096 to the drive before the first calculation.
 */
namespace Seldelio.DctEthernetComms.Scope
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Seldelio.DctEthernetComms.Interfaces;

    public class ScopeSamplingAndTriggerManager : IScopeSamplingAndTriggerManager1, IScopeSamplingAndTriggerManager
    {
        private Dictionary<ParameterTagsEnum, long> tags;

        private ISimpleDriveInfo5 drive;

        private IDriveParameterServiceProxy parameterSvc;

        /// <summary>
        /// Backing value, refreshed by every read of NoOfChannels.
        /// </summary>
        private uint numberOfChannels;

        private List<SampleRate> sampleRatesInMs;

        /// <summary>
        /// Gets or sets the noOfChannels.
        /// </summary>
        /// <value>
        /// The number of channels.
        /// </value>
        public uint NoOfChannels
        {
            get
            {
                // A value that does not parse makes TryParse store 0, so the property returns 0
                // rather than throwing.
                uint.TryParse(this.GetParameterValue(this.drive, this.tags[ParameterTagsEnum.NoOfChannels]), out this.numberOfChannels);
                return numberOfChannels;
            }

            set
            {
                // After the write, the sample rate is recomputed and the trigger source list is
                // rebuilt for the new count.
                this.parameterSvc.SetParameterValue(this.drive, this.tags[ParameterTagsEnum.NoOfChannels], value.ToString());
                CalculateSampleRate();
                this.SetupTriggerSourceNumbers();
            }
        }

        /// <summary>
        /// Gets or sets the Sample number.
        /// </summary>
        /// <value>
        /// The sample number.
        /// </value>
        public uint SampleNumber
        {
            get
            {
                // Unlike NoOfChannels, a non-numeric drive value throws FormatException here.
                return uint.Parse(this.GetParameterValue(this.drive, this.tags[ParameterTagsEnum.SampleNumbers]));
            }

            set
            {
                this.parameterSvc.SetParameterValue(this.drive, this.tags[ParameterTagsEnum.SampleNumbers], value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the Sampling number.
        /// </summary>
        /// <value>
        /// The sampling number.
        /// </value>
        public uint SamplingNumber
        {
            get
            {
                return uint.Parse(this.GetParameterValue(this.drive, this.tags[ParameterTagsEnum.SamplingNumber]));
            }

            set
            {
                this.parameterSvc.SetParameterValue(this.drive, this.tags[ParameterTagsEnum.SamplingNumber], value.ToString());
            }
        }

        /// <summary>
        /// Gets the sample rate in ms.
        /// </summary>
        /// <value>
        /// The sample rate in ms.
        /// </value>
        public decimal SampleRateInMs { get; private set; }

        /// <summary>
        /// Gets the sample rates in ms. (1-10) ms
        /// </summary>
        /// <value>
        /// The sample rates in ms.
        /// </value>
        public List<SampleRate> SampleRatesInMs
        {
            get
            {
                if (this.sampleRatesInMs == null)
                {
                    // Built once, using the time tick and stack frequency at the time of first
                    // read, with one SampleRate for each value 1 to 10; only the TimeTick setter
                    // clears it for a rebuild.
                    this.sampleRatesInMs = Enumerable.Range(1, 10).Select(d => new SampleRate(d, this.TimeTick, this.StackFrequencykHz)).ToList();
                }

                return this.sampleRatesInMs;
            }
        }

        SampleRate selectedSampleRate;

        /// <summary>
        /// Gets or sets the selected sample rate.
        /// </summary>
        /// <value>
        /// The selected sample rate.
        /// </value>
        public SampleRate SelectedSampleRate
        {
            get
            {
                return selectedSampleRate;
            }

            set
            {
                // A null value is ignored and leaves both the previous selection and the drive
                // unchanged.
                if (value != null)
                {
                    this.selectedSampleRate = value;
                    // The rate's sampling number goes to the drive first, because
                    // CalculateSampleRate reads it back and then replaces selectedSampleRate with
                    // the list entry whose rate matches the result, or null if none does.
                    this.SamplingNumber = (uint)this.selectedSampleRate.SamplingNumber;
                    this.CalculateSampleRate();
                }
            }
        }

        /// <summary>
        /// Gets the Stack Frequency kHz.
        /// </summary>
        /// <value>
        /// The Stack Frequency kHz.
        /// </value>
        public decimal StackFrequencykHz
        {
            get
            {
                try
                {
                    var stackFrequency = this.GetParameterValue(this.drive,
                    this.tags[ParameterTagsEnum.StackFrequency]);

                    // The drive text uses a dot as decimal separator; it is converted to the UI
                    // culture's separator, so "8.5" becomes "8,5" under a comma culture and parses
                    // as 8.5.
                    stackFrequency = stackFrequency.Replace(".",
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator);

                    return decimal.Parse(stackFrequency, CultureInfo.CurrentUICulture);
                }
                catch
                {
                    // Any read or parse failure yields zero.
                    return decimal.Zero;
                }
            }
        }

        /// <summary>
        /// Gets or sets the time tick, aka Sampling interval.
        /// </summary>
        /// <value>
        /// The time tick in milliSec.
        /// </value>
        public TimeTickEnum TimeTick
        {
            get
            {
                // Falls back to T1 when the drive text does not name a TimeTickEnum member.
                return this.ParseEnum<TimeTickEnum>(this.drive,
                this.tags[ParameterTagsEnum.TimeTick],
                TimeTickEnum.T1);
            }

            set
            {
                this.parameterSvc.SetParameterValue(
                    this.drive,
                    this.tags[ParameterTagsEnum.TimeTick],
                    ((uint)value).ToString());
                // Cleared so the rate list is rebuilt with the new tick on its next read.
                this.sampleRatesInMs = null;
                this.CalculateSampleRate();
            }
        }

        /// <summary>
        /// Gets or sets the Trigger mode.
        /// </summary>
        /// <value>
        /// The trigger mode.
        /// </value>
        public TriggerModeEnum TriggerMode
        {
            get
            {
                // Falls back to SCROLLING on unreadable text; the setter recomputes the sample
                // rate after writing.
                return this.ParseEnum<TriggerModeEnum>(this.drive,
                this.tags[ParameterTagsEnum.Mode],
                TriggerModeEnum.SCROLLING);
            }

            set
            {
                this.parameterSvc.SetParameterValue(
                    this.drive,
                    this.tags[ParameterTagsEnum.Mode],
                    ((uint)value).ToString());
                this.CalculateSampleRate();
            }
        }

        /// <summary>
        /// Gets or sets the Trigger direction.
        /// </summary>
        /// <value>
        /// The trigger direction.
        /// </value>
        public TriggerDirectionEnum TriggerDirection
        {
            get
            {
                return this.ParseEnum<TriggerDirectionEnum>(this.drive,
                this.tags[ParameterTagsEnum.TriggerDirection],
                TriggerDirectionEnum.FALLING);
            }

            set
            {
                this.parameterSvc.SetParameterValue(
                    this.drive,
                    this.tags[ParameterTagsEnum.TriggerDirection],
                    ((uint)value).ToString());
            }
        }

        /// <summary>
        /// Gets or sets Trigger level.
        /// </summary>
        /// <value>
        /// The trigger level.
        /// </value>
        public float TriggerLevel
        {
            get
            {
                var result = this.GetParameterValue(this.drive, this.tags[ParameterTagsEnum.TriggerLevel]);

                // There is no fallback here: text that still does not parse after separator
                // conversion throws.
                result = result.Replace(".",
                    CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator);

                return float.Parse(result, CultureInfo.CurrentUICulture);
            }

            set
            {
                // Formatted in the UI culture and then converted to a dot separator, so 1,5 under
                // a comma culture is sent as "1.5".
                string result = value.ToString(CultureInfo.CurrentUICulture).Replace(CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator, ".");
                this.parameterSvc.SetParameterValue(
                    this.drive,
                    this.tags[ParameterTagsEnum.TriggerLevel],
                    result);
            }
        }

        /// <summary>
        /// Gets or sets Trigger offset.
        /// </summary>
        /// <value>
        /// The trigger offset.
        /// </value>
        public uint TriggerOffset
        {
            get
            {
                return uint.Parse(this.GetParameterValue(this.drive, this.tags[ParameterTagsEnum.TriggerOffset]));
            }

            set
            {
                this.parameterSvc.SetParameterValue(
                    this.drive,
                    this.tags[ParameterTagsEnum.TriggerOffset],
                    value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the trigger source.
        /// </summary>
        /// <value>
        /// The trigger source.
        /// </value>
        public uint TriggerSource
        {
            get
            {
                return uint.Parse(this.GetParameterValue(this.drive, this.tags[ParameterTagsEnum.TriggerSource]));
            }

            set
            {
                this.parameterSvc.SetParameterValue(
                    this.drive,
                    this.tags[ParameterTagsEnum.TriggerSource],
                    value.ToString());
            }
        }

        private List<uint> triggerSourceNumbers = new List<uint>();

        /// <summary>
        /// Gets the trigger source numbers.
        /// </summary>
        /// <value>
        /// The trigger source numbers.
        /// </value>
        public List<uint> TriggerSourceNumbers
        {
            get
            {
                // Built on first read when empty; otherwise the list from the last NoOfChannels
                // set is returned.
                if (triggerSourceNumbers.Count == 0)
                {
                    this.SetupTriggerSourceNumbers();
                }

                return triggerSourceNumbers;
            }
        }

        private bool useFastSampleRate;

        public bool UseFastSampleRate
        {
            get { return useFastSampleRate; }
            set
            {
                // Setting the flag triggers a recalculation of the sample rate.
                useFastSampleRate = value;
                CalculateSampleRate();
            }
        }

        public ScopeSamplingAndTriggerManager(ISimpleDriveInfo5 drive,
            IDriveParameterServiceProxy parameterSvc)
        {
            this.drive = drive;
            this.parameterSvc = parameterSvc;
            // The tag table must be loaded before any property is touched, since every getter and
            // setter looks up its tag there.
            this.tags = this.parameterSvc.GetScopeParameterTags(this.drive.DriveType);

            // Writes this sample number to the drive, so creating the manager changes the drive's
            // setting.
            this.SampleNumber = 4096;
            CalculateSampleRate();
        }

        private void CalculateSampleRate()
        {
            // Any failure, such as a parse error or a zero stack frequency in the division, is
            // swallowed, leaving SampleRateInMs and selectedSampleRate at their previous values.
            try
            {
                // Every read of TriggerMode, TimeTick, SamplingNumber and StackFrequencykHz
                // queries the drive.
                if (this.TriggerMode == TriggerModeEnum.SCROLLING)
                {
                    if (TimeTick == TimeTickEnum.T1)
                    {
                        // With T1 the sampling number is the rate in ms; otherwise it is divided
                        // by twice the stack frequency in kHz, so 4 / (2 × 8) = 0.25 ms.
                        this.SampleRateInMs = this.SamplingNumber;
                    }
                    else
                    {
                        this.SampleRateInMs = this.SamplingNumber / (2M * this.StackFrequencykHz);
                    }
                }
                else
                {
                    if (TimeTick == TimeTickEnum.T1)
                    {
                        this.SampleRateInMs = this.SamplingNumber;
                    }
                    else
                    {
                        this.SampleRateInMs = this.SamplingNumber / (2M * this.StackFrequencykHz);
                    }
                }

                // Uses exact decimal equality against the rate list; no match leaves
                // selectedSampleRate null.
                selectedSampleRate = SampleRatesInMs.Where(r => r.SampleRateInMs == SampleRateInMs).FirstOrDefault();
            }
            catch
            {
            }
        }

        private string GetParameterValue(ISimpleDriveInfo5 driveInfo, long tag)
        {
            var value = this.parameterSvc.GetParameterValueInfo(driveInfo, tag);
            return value.Value;
        }

        private T ParseEnum<T>(ISimpleDriveInfo5 driveInfo, long tag, T failValue)
        {
            try
            {
                var value = this.parameterSvc.GetParameterValueInfo(driveInfo, tag);
                // Spaces in the drive text become underscores, so text like "A B" matches a member
                // named A_B; a failed read or an unmatched name returns failValue.
                var newValue = value.Value.Replace(" ", "_");
                return (T)Enum.Parse(typeof(T), newValue);
            }
            catch
            {
                return failValue;
            }
        }

        private void SetupTriggerSourceNumbers()
        {
            this.triggerSourceNumbers.Clear();
            // NoOfChannels is read from the drive on every loop check; with 3 channels the list
            // becomes 1, 2, 3, and with 0 it stays empty.
            for (uint i = 1; i <= this.NoOfChannels; i++)
            {
                this.triggerSourceNumbers.Add(i);
            }

            // A trigger source beyond the channel count is reset to 1 on the drive, for example
            // source 5 with 3 channels.
            if (this.TriggerSource > this.NoOfChannels)
            {
                this.TriggerSource = 1;
            }
        }
    }
}

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// One selectable scope sample rate: the drive's sampling number and the period it gives.
    /// </summary>
    public class SampleRate
    {
        /// <summary>
        /// The period is worked out as the drive does: with the T1 time tick the sampling number is
        /// the period in ms; with WAV it counts half periods of the stack frequency.
        /// </summary>
        public SampleRate(int samplingNumber, TimeTickEnum timeTick, decimal stackFrequencykHz)
        {
            this.SamplingNumber = samplingNumber;
            if (timeTick == TimeTickEnum.T1)
            {
                this.SampleRateInMs = samplingNumber;
            }
            else
            {
                this.SampleRateInMs = samplingNumber / (2M * stackFrequencykHz);
            }
        }

        public int SamplingNumber { get; private set; }

        public decimal SampleRateInMs { get; private set; }

        public override string ToString()
        {
            return this.SampleRateInMs.ToString("N3") + " ms";
        }
    }
}

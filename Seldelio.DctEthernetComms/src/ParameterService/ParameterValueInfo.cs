using System;
using System.Globalization;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// One entry of a value reply (see ParameterValueInfoCollection). JavaScriptSerializer
    /// matches the keys to the properties without regard to case.
    /// </summary>
    public class ParameterValueInfo : IParameterValueInfo2
    {
        public ParameterValueInfo()
        {
            this.ValidTag = true;
        }

        public long PNO { get; set; }

        public string Value { get; set; }

        public string Units { get; set; }

        /// <summary>
        /// Milliseconds since the drive started, as the drive sends them; null when not sent.
        /// </summary>
        public string Timestamp { get; set; }

        public TimeSpan Time_Stamp
        {
            get
            {
                return string.IsNullOrEmpty(this.Timestamp) ? TimeSpan.Zero
                    : TimeSpan.FromMilliseconds(double.Parse(this.Timestamp, CultureInfo.InvariantCulture));
            }
        }

        public bool ValidTag { get; set; }

        public string Alt { get; set; }

        public string Eng { get; set; }
    }
}

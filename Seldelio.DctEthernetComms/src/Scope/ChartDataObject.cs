using System;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Scope
{
    /// <summary>
    /// Chart data object model used to display data on a chart
    /// </summary>
    public class ChartDataObject : IChartDataObject
    {
        /// <summary>
        /// Null when no value has been set; ToString then prints an empty value after the colon.
        /// </summary>
        public float? Value { get; set; }
        public TimeSpan TimeStamp { get; set; }

        public override string ToString()
        {
            return TimeStamp.ToString() + " : " + Value.ToString();
        }
    }
}

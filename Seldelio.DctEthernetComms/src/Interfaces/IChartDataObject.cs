using System;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// One chart point: the time of the sample and its value, null where there is no value.
    /// </summary>
    public interface IChartDataObject
    {
        TimeSpan TimeStamp { get; }
        float? Value { get; set; }
    }
}

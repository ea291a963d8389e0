// Stand-in for SciChart's ranges (SciChart.Data.Model).
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range from Min to Max.
    /// </summary>
    public interface IRange
    {
        /// <summary>Start of the range.</summary>
        object Min { get; set; }

        /// <summary>End of the range.</summary>
        object Max { get; set; }

        /// <summary>Max - Min.</summary>
        object Diff { get; }

        /// <summary>True when Min and Max are real values with Min no greater than Max.</summary>
        bool IsDefined { get; }

        /// <summary>
        /// A new range widened by the given fractions of its width at each end.
        /// </summary>
        IRange GrowBy(double minFraction, double maxFraction);

        /// <summary>
        /// Sets Min and Max from doubles; returns this range.
        /// </summary>
        IRange SetMinMax(double min, double max);
    }

    /// <summary>
    /// A range of doubles.
    /// </summary>
    public class DoubleRange : IRange
    {
        /// <summary>Start of the range.</summary>
        public double Min { get; set; }

        /// <summary>End of the range.</summary>
        public double Max { get; set; }

        object IRange.Min { get { return this.Min; } set { this.Min = Convert.ToDouble(value); } }

        object IRange.Max { get { return this.Max; } set { this.Max = Convert.ToDouble(value); } }

        /// <summary>Max - Min.</summary>
        public object Diff { get { return this.Max - this.Min; } }

        /// <summary>True when Min and Max are finite with Min no greater than Max.</summary>
        public bool IsDefined
        {
            get { return !double.IsNaN(this.Min) && !double.IsInfinity(this.Min) && !double.IsNaN(this.Max) && !double.IsInfinity(this.Max) && this.Min <= this.Max; }
        }

        /// <summary>
        /// A new range widened by the given fractions of its width at each end.
        /// </summary>
        public IRange GrowBy(double minFraction, double maxFraction)
        {
            double diff = this.Max - this.Min;
            return new DoubleRange().SetMinMax(this.Min - diff * minFraction, this.Max + diff * maxFraction);
        }

        /// <summary>
        /// Sets Min and Max; returns this range.
        /// </summary>
        public IRange SetMinMax(double min, double max)
        {
            this.Min = min;
            this.Max = max;
            return this;
        }

        public override bool Equals(object obj)
        {
            DoubleRange other = obj as DoubleRange;
            return other != null && other.Min.Equals(this.Min) && other.Max.Equals(this.Max);
        }

        public override int GetHashCode()
        {
            return this.Min.GetHashCode() ^ this.Max.GetHashCode();
        }
    }

    /// <summary>
    /// A range of time spans.
    /// </summary>
    public class TimeSpanRange : IRange
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>Start of the range.</summary>
        public TimeSpan Min { get; set; }

        /// <summary>End of the range.</summary>
        public TimeSpan Max { get; set; }

        object IRange.Min { get { return this.Min; } set { this.Min = (TimeSpan)value; } }

        object IRange.Max { get { return this.Max; } set { this.Max = (TimeSpan)value; } }

        /// <summary>Max - Min, a TimeSpan.</summary>
        public object Diff { get { return this.Max - this.Min; } }

        /// <summary>True when Min is no greater than Max.</summary>
        public bool IsDefined { get { return this.Min <= this.Max; } }

        /// <summary>
        /// A new range widened by the given fractions of its width at each end.
        /// </summary>
        public IRange GrowBy(double minFraction, double maxFraction)
        {
            long diff = (this.Max - this.Min).Ticks;
            return new TimeSpanRange(this.Min - new TimeSpan((long)(diff * minFraction)), this.Max + new TimeSpan((long)(diff * maxFraction)));
        }

        /// <summary>
        /// Sets Min and Max from tick counts; returns this range.
        /// </summary>
        public IRange SetMinMax(double min, double max)
        {
            this.Min = new TimeSpan((long)min);
            this.Max = new TimeSpan((long)max);
            return this;
        }

        public override bool Equals(object obj)
        {
            TimeSpanRange other = obj as TimeSpanRange;
            return other != null && other.Min == this.Min && other.Max == this.Max;
        }

        public override int GetHashCode()
        {
            return this.Min.GetHashCode() ^ this.Max.GetHashCode();
        }
    }
}

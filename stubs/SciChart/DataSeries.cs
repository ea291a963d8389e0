// Stand-in for SciChart's data series: plain lists of X and Y values.
using System.Collections;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// A series of X and Y values.
    /// </summary>
    public interface IDataSeries
    {
        /// <summary>Name shown for the series.</summary>
        string SeriesName { get; set; }

        /// <summary>Most points kept; the oldest go first. 0 keeps all.</summary>
        int FifoCapacity { get; set; }

        /// <summary>The X values.</summary>
        IList XValues { get; }

        /// <summary>The Y values.</summary>
        IList YValues { get; }

        /// <summary>Removes every point.</summary>
        void Clear();
    }

    /// <summary>
    /// A series of typed X and Y values.
    /// </summary>
    public interface IDataSeries<TX, TY> : IDataSeries
    {
        /// <summary>The X values.</summary>
        new IList<TX> XValues { get; }

        /// <summary>The Y values.</summary>
        new IList<TY> YValues { get; }
    }

    /// <summary>
    /// A series of X,Y points.
    /// </summary>
    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY>
    {
        /// <summary>True when the series holds a point.</summary>
        bool HasValues { get; }
    }

    /// <summary>
    /// A series of X,Y points in two lists.
    /// </summary>
    public class XyDataSeries<TX, TY> : IXyDataSeries<TX, TY>
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        /// <summary>Name shown for the series.</summary>
        public string SeriesName { get; set; }

        /// <summary>Most points kept; the oldest go first. 0 keeps all.</summary>
        public int FifoCapacity { get; set; }

        /// <summary>True when the series holds a point.</summary>
        public bool HasValues { get { return this.xValues.Count > 0; } }

        /// <summary>The X values.</summary>
        public IList<TX> XValues { get { return this.xValues; } }

        /// <summary>The Y values.</summary>
        public IList<TY> YValues { get { return this.yValues; } }

        IList IDataSeries.XValues { get { return this.xValues; } }

        IList IDataSeries.YValues { get { return this.yValues; } }

        /// <summary>
        /// Adds a point; past FifoCapacity the oldest point goes.
        /// </summary>
        public void Append(TX x, TY y)
        {
            this.xValues.Add(x);
            this.yValues.Add(y);
            if (this.FifoCapacity > 0 && this.xValues.Count > this.FifoCapacity)
            {
                this.xValues.RemoveAt(0);
                this.yValues.RemoveAt(0);
            }
        }

        /// <summary>Removes every point.</summary>
        public void Clear()
        {
            this.xValues.Clear();
            this.yValues.Clear();
        }
    }
}

// Stand-in for SciChart's axes: they keep their settings and visible range and draw nothing.
using SciChart.Charting.Services;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// When an axis fits its range to the data.
    /// </summary>
    public enum AutoRange
    {
        Always,
        Never
    }

    /// <summary>
    /// Which side of the chart an axis sits on.
    /// </summary>
    public enum AxisAlignment
    {
        Left
    }

    /// <summary>
    /// A chart axis.
    /// </summary>
    public interface IAxis
    {
        /// <summary>Id that series name in YAxisId.</summary>
        string Id { get; set; }

        /// <summary>When the axis fits its range to the data.</summary>
        AutoRange AutoRange { get; set; }

        /// <summary>The range shown.</summary>
        IRange VisibleRange { get; set; }

        /// <summary>The range that shows all data.</summary>
        IRange GetMaximumRange();

        /// <summary>The Y range of the data in a render pass.</summary>
        IRange CalculateYRange(RenderPassInfo renderPassInfo);
    }

    /// <summary>
    /// Stand-in axis: a control that keeps its settings and visible range. No series is drawn
    /// against it, so the range that shows all data is its visible range.
    /// </summary>
    public abstract class AxisBase : Control, IAxis
    {
        private IRange visibleRange;

        /// <summary>
        /// Raised when VisibleRange is set to a different range.
        /// </summary>
        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        /// <summary>Id that series name in YAxisId.</summary>
        public string Id { get; set; }

        /// <summary>Axis title.</summary>
        public string AxisTitle { get; set; }

        /// <summary>Side of the chart.</summary>
        public AxisAlignment AxisAlignment { get; set; }

        /// <summary>When the axis fits its range to the data.</summary>
        public AutoRange AutoRange { get; set; }

        /// <summary>Format of the cursor label.</summary>
        public string CursorTextFormatting { get; set; }

        /// <summary>Format of the tick labels.</summary>
        public string TextFormatting { get; set; }

        /// <summary>Thickness of the axis line.</summary>
        public double StrokeThickness { get; set; }

        /// <summary>The range of the data: the visible range, as nothing is drawn.</summary>
        public IRange DataRange { get { return this.visibleRange; } }

        /// <summary>The range shown.</summary>
        public IRange VisibleRange
        {
            get { return this.visibleRange; }
            set
            {
                if (object.Equals(this.visibleRange, value))
                {
                    return;
                }
                this.visibleRange = value;
                if (this.VisibleRangeChanged != null)
                {
                    this.VisibleRangeChanged(this, new VisibleRangeChangedEventArgs(value));
                }
            }
        }

        /// <summary>The range that shows all data: the visible range, as nothing is drawn.</summary>
        public IRange GetMaximumRange()
        {
            return this.visibleRange;
        }

        /// <summary>The Y range of the data: the visible range, as nothing is drawn.</summary>
        public IRange CalculateYRange(RenderPassInfo renderPassInfo)
        {
            return this.visibleRange;
        }
    }

    /// <summary>
    /// A numeric axis.
    /// </summary>
    public class NumericAxis : AxisBase
    {
    }

    /// <summary>
    /// A time axis.
    /// </summary>
    public class TimeSpanAxis : AxisBase
    {
    }
}

namespace SciChart.Charting.Visuals.Events
{
    /// <summary>
    /// Carries an axis's new visible range.
    /// </summary>
    public class VisibleRangeChangedEventArgs : System.EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange newVisibleRange)
        {
            this.NewVisibleRange = newVisibleRange;
        }

        /// <summary>The new visible range.</summary>
        public IRange NewVisibleRange { get; private set; }
    }
}

namespace SciChart.Charting.Model
{
    using SciChart.Charting.Visuals.Axes;

    /// <summary>
    /// A collection of axes.
    /// </summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
    }
}

namespace SciChart.Charting.Services
{
    /// <summary>
    /// What one render pass draws.
    /// </summary>
    public class RenderPassInfo
    {
        /// <summary>The point series of the pass.</summary>
        public object[] PointSeries { get; set; }

        /// <summary>The series of the pass.</summary>
        public object[] RenderableSeries { get; set; }
    }
}

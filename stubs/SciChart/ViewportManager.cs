// Stand-in for SciChart's viewport managers: nothing is drawn, so there is no extent to zoom to.
using SciChart.Charting.Services;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System;

namespace SciChart.Charting.ViewportManagers
{
    /// <summary>
    /// Sets the ranges of a chart's axes.
    /// </summary>
    public interface IViewportManager
    {
        /// <summary>Zooms X to the data extent over the given time.</summary>
        void AnimateZoomExtentsX(TimeSpan duration);
    }

    /// <summary>
    /// Base of viewport managers: the chart asks it for each axis's new range.
    /// </summary>
    public abstract class ViewportManagerBase : IViewportManager
    {
        /// <summary>Called when an axis's visible range has changed.</summary>
        public abstract void OnVisibleRangeChanged(IAxis axis);

        /// <summary>Called after the surface has drawn.</summary>
        public abstract void OnParentSurfaceRendered(ISciChartSurface sciChartSurface);

        /// <summary>The X range the axis should show next.</summary>
        protected abstract IRange OnCalculateNewXRange(IAxis xAxis);

        /// <summary>The Y range the axis should show next.</summary>
        protected abstract IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo);

        /// <summary>The range that fits the axis's data: here its maximum range.</summary>
        public virtual IRange CalculateAutoRange(IAxis axis)
        {
            return axis.GetMaximumRange();
        }

        /// <summary>Zooms X to the data extent: the stand-in draws nothing, so this does nothing.</summary>
        public void AnimateZoomExtentsX(TimeSpan duration)
        {
        }
    }
}

/*
 * Supplies the chart's viewport calculations for SciChart. An axis is re-ranged only while its
 * AutoRange is Always; otherwise it keeps its current visible range. For the X axis this means the
 * axis's maximum data range, and for a Y axis the range computed for the render pass.
 */
using SciChart.Charting.Services;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace AC30Scope.ViewModels
{
    public class CustomViewPortManager : SciChart.Charting.ViewportManagers.ViewportManagerBase
    {
        /// <summary>
        /// Left empty, so user or code changes to a visible range trigger no extra work here.
        /// </summary>
        public override void OnVisibleRangeChanged(IAxis axis)
        {

        }
        public override void OnParentSurfaceRendered(SciChart.Charting.Visuals.ISciChartSurface sciChartSurface)
        {

        }

        protected override IRange OnCalculateNewXRange(IAxis xAxis)
        {
            if (xAxis.AutoRange == AutoRange.Always)
            {
                IRange calculatedXRange = xAxis.GetMaximumRange();
                if (calculatedXRange != null && calculatedXRange.IsDefined)
                {
                return calculatedXRange;
                }
            }
            return xAxis.VisibleRange;
        }
        /// <summary>
        /// A Y axis is auto-ranged only when both series collections of the render pass are
        /// present. The computed range is padded by 5% of its span at each end, so data from 0 to
        /// 100 gives an axis from -5 to 105.
        /// </summary>
        protected override IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            if (yAxis.AutoRange == AutoRange.Always && renderPassInfo.PointSeries != null && renderPassInfo.RenderableSeries != null)
            {
                IRange calculatedYRange = yAxis.CalculateYRange(renderPassInfo);
                if (calculatedYRange != null && calculatedYRange.IsDefined)
                {
                    return calculatedYRange.GrowBy(0.05, 0.05);
                }
            }
            return yAxis.VisibleRange;
        }
        public override IRange CalculateAutoRange(IAxis axis)
        {
            return base.CalculateAutoRange(axis);
        }
    }
}

// Stand-in for SciChart's chart surface: it holds what a chart XAML binds and draws nothing.
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// A chart surface.
    /// </summary>
    public interface ISciChartSurface
    {
    }

    /// <summary>
    /// Stand-in chart surface: a plain control with the chart's properties as dependency
    /// properties; it draws nothing.
    /// </summary>
    public class SciChartSurface : Control, ISciChartSurface
    {
        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register("RenderableSeries", typeof(IEnumerable), typeof(SciChartSurface));
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register("XAxis", typeof(IAxis), typeof(SciChartSurface));
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register("XAxes", typeof(AxisCollection), typeof(SciChartSurface));
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register("YAxes", typeof(AxisCollection), typeof(SciChartSurface));
        public static readonly DependencyProperty ViewportManagerProperty = DependencyProperty.Register("ViewportManager", typeof(IViewportManager), typeof(SciChartSurface));
        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register("ChartModifier", typeof(ChartModifierBase), typeof(SciChartSurface));

        /// <summary>
        /// Says that this is the unlicensed stand-in.
        /// </summary>
        public static string VersionAndLicenseInfo
        {
            get { return "Unlicensed SciChart stand-in " + VersionInfo + ": it draws no charts."; }
        }

        /// <summary>
        /// The stand-in's assembly version.
        /// </summary>
        public static string VersionInfo
        {
            get { return typeof(SciChartSurface).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The series shown, e.g. those SeriesBinding makes from LineRenderableSeriesViewModels.
        /// </summary>
        public IEnumerable RenderableSeries
        {
            get { return (IEnumerable)GetValue(RenderableSeriesProperty); }
            set { SetValue(RenderableSeriesProperty, value); }
        }

        /// <summary>
        /// The X axis.
        /// </summary>
        public IAxis XAxis
        {
            get { return (IAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        /// <summary>
        /// The X axes.
        /// </summary>
        public AxisCollection XAxes
        {
            get { return (AxisCollection)GetValue(XAxesProperty); }
            set { SetValue(XAxesProperty, value); }
        }

        /// <summary>
        /// The Y axes.
        /// </summary>
        public AxisCollection YAxes
        {
            get { return (AxisCollection)GetValue(YAxesProperty); }
            set { SetValue(YAxesProperty, value); }
        }

        /// <summary>
        /// The viewport manager.
        /// </summary>
        public IViewportManager ViewportManager
        {
            get { return (IViewportManager)GetValue(ViewportManagerProperty); }
            set { SetValue(ViewportManagerProperty, value); }
        }

        /// <summary>
        /// The mouse modifier, e.g. a ModifierGroup.
        /// </summary>
        public ChartModifierBase ChartModifier
        {
            get { return (ChartModifierBase)GetValue(ChartModifierProperty); }
            set { SetValue(ChartModifierProperty, value); }
        }

        /// <summary>
        /// Accepts a runtime licence key and stores nothing: the stand-in has nothing to unlock.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }
    }
}

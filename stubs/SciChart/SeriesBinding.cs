// Stand-in for SciChart's XAML side: its XAML namespace, mapped to the stand-in's namespaces that
// the app's XAML uses, and SeriesBinding, which turns series view models into series styled by
// their StyleKey; nothing is drawn.
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Model.ChartSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// Binds a chart's RenderableSeries to a collection of series view models, e.g.
    /// RenderableSeries="{s:SeriesBinding ChannelDataVMCollection}": each view model becomes a
    /// FastLineRenderableSeries whose DataContext is the view model and whose Style is the resource
    /// that the view model's StyleKey names, found from the chart.
    /// </summary>
    public class SeriesBinding : MarkupExtension, IValueConverter
    {
        private FrameworkElement chart;

        public SeriesBinding(string path)
        {
            this.Path = path;
        }

        /// <summary>Path of the view model collection in the chart's DataContext.</summary>
        public string Path { get; set; }

        /// <summary>
        /// A binding to the collection that makes the series through Convert.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            this.chart = ((IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget))).TargetObject as FrameworkElement;
            return new Binding(this.Path) { Converter = this }.ProvideValue(serviceProvider);
        }

        /// <summary>
        /// One series per view model, made again each time the collection property is raised.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((IEnumerable)value).Cast<LineRenderableSeriesViewModel>().Select(vm => new FastLineRenderableSeries
            {
                DataContext = vm,
                Style = this.chart.TryFindResource(vm.StyleKey) as Style
            }).ToList();
        }

        /// <summary>The series are only read from the view models.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

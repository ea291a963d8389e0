// Stand-in for SciChart's line series, its view model, point marker and drawing enums: it keeps
// the settings a chart would draw with and draws nothing.
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Numerics;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>
    /// How a line treats NaN points.
    /// </summary>
    public enum LineDrawMode
    {
        Gaps
    }

    /// <summary>
    /// A line series on a chart, made by SeriesBinding from a series view model: its DataContext
    /// is the view model and its Style the one the view model's StyleKey names.
    /// </summary>
    public class FastLineRenderableSeries : Control
    {
    }
}

namespace SciChart.Data.Numerics
{
    /// <summary>
    /// How a series reduces the points it draws.
    /// </summary>
    public enum ResamplingMode
    {
        Auto
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>
    /// A cross drawn at each point.
    /// </summary>
    public class CrossPointMarker : Control
    {
        /// <summary>Colour of the cross.</summary>
        public Color Stroke { get; set; }

        /// <summary>Line thickness of the cross.</summary>
        public double StrokeThickness { get; set; }
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// View model of a line series; each setter raises PropertyChanged with its property name.
    /// </summary>
    public class LineRenderableSeriesViewModel : INotifyPropertyChanged
    {
        private IDataSeries dataSeries;
        private bool isVisible = true;
        private LineDrawMode drawNaNAs;
        private string styleKey;
        private CrossPointMarker pointMarker;
        private Color stroke;
        private int strokeThickness;
        private string yAxisId;
        private ResamplingMode resamplingMode;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The points.</summary>
        public IDataSeries DataSeries { get { return this.dataSeries; } set { this.dataSeries = value; this.OnPropertyChanged("DataSeries"); } }

        /// <summary>Whether the series is shown.</summary>
        public bool IsVisible { get { return this.isVisible; } set { this.isVisible = value; this.OnPropertyChanged("IsVisible"); } }

        /// <summary>How NaN points are drawn.</summary>
        public LineDrawMode DrawNaNAs { get { return this.drawNaNAs; } set { this.drawNaNAs = value; this.OnPropertyChanged("DrawNaNAs"); } }

        /// <summary>Key of the style the series takes.</summary>
        public string StyleKey { get { return this.styleKey; } set { this.styleKey = value; this.OnPropertyChanged("StyleKey"); } }

        /// <summary>Marker drawn at each point.</summary>
        public CrossPointMarker PointMarker { get { return this.pointMarker; } set { this.pointMarker = value; this.OnPropertyChanged("PointMarker"); } }

        /// <summary>Line colour.</summary>
        public Color Stroke { get { return this.stroke; } set { this.stroke = value; this.OnPropertyChanged("Stroke"); } }

        /// <summary>Line thickness.</summary>
        public int StrokeThickness { get { return this.strokeThickness; } set { this.strokeThickness = value; this.OnPropertyChanged("StrokeThickness"); } }

        /// <summary>Id of the Y axis the series is drawn against.</summary>
        public string YAxisId { get { return this.yAxisId; } set { this.yAxisId = value; this.OnPropertyChanged("YAxisId"); } }

        /// <summary>How the series reduces the points it draws.</summary>
        public ResamplingMode ResamplingMode { get { return this.resamplingMode; } set { this.resamplingMode = value; this.OnPropertyChanged("ResamplingMode"); } }

        /// <summary>
        /// Raises PropertyChanged.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

/*
 * Wraps one scope channel from a drive as a chart line series that also owns its own Y axis, and
 * relays the channel's settings (colour, line width, min/max, auto-scale, name, tag) to
 * data-binding through property-change events. The constructor subscribes to the channel's
 * ChannelChanged event, and each time it fires SetAxis rebuilds the axis and series styling from
 * the channel and re-announces the bound properties. Samples arrive through AddSeriesData, which
 * appends time-stamped points to the series. AddNullData inserts NaN points that are drawn as
 * gaps. Reset clears the time bookkeeping, and Dispose empties the series and detaches every
 * handler the constructor attached.
 */
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using LineDrawMode = SciChart.Charting.Visuals.RenderableSeries.LineDrawMode;
using NumericAxis = SciChart.Charting.Visuals.Axes.NumericAxis;

namespace AC30Scope.ViewModels
{
	/// <summary>
	/// The series must be given an XyDataSeries&lt;TimeSpan, double&gt; as its DataSeries, because
	/// the append methods cast to that type.
	/// </summary>
	public class ChannelDataVM : LineRenderableSeriesViewModel, INotifyPropertyChanged, IDisposable
	{
		private RelayCommand increaseLineWidthCommand;
		private RelayCommand decreaseLineWidthCommand;
		private RelayCommand showChannelLineWidthAdornerCommand;
		private RelayCommand showChannelMinMaxAdornerCommand;

		private RelayCommand<string> quickSetMinMaxCommand;

		private IScopeChannel2 channel;
		private string driveName;
		private int decimalPlaces = 4;
		private bool handlingVisibleRangeChange;
		private bool lineWidthAdornerIsVisible;
		private bool channelMinMaxAdornerIsVisible;

		private int bufferCounter = 1;
		/// <summary>
		/// Offset added to every incoming drive time stamp before it is plotted; Reset sets it back
		/// to zero.
		/// </summary>
		private TimeSpan bufferTimeBaseAdder = new TimeSpan(0, 0, 0, 0);
		/// <summary>
		/// Reads and writes the channel's AutoScale flag directly, so SetAxis picks it up as
		/// AutoRange.Always or Never the next time it runs.
		/// </summary>
		public bool AutoZoom
		{
			get => channel.AutoScale;
			set
			{
				channel.AutoScale = value;
				OnPropertyChanged("AutoZoom");
			}
		}

		public string ChannelNo
		{
			get
			{
				return channel.ChannelNo.ToString();
			}
		}

		public bool ChannelMinMaxAdornerIsVisible
		{
			get => channelMinMaxAdornerIsVisible;
			set
			{
				channelMinMaxAdornerIsVisible = value;
				OnPropertyChanged("ChannelMinMaxAdornerIsVisible");
			}
		}

		public Color Color
		{
			get => channel.Color;
			set
			{
				channel.Color = value;
				OnPropertyChanged("Color");
			}
		}

		/// <summary>
		/// Builds a new brush from Color on every read, so bindings see a colour change only after
		/// "ColorBrush" is raised, as SetAxis does.
		/// </summary>
		public Brush ColorBrush => new SolidColorBrush(Color);

		public int DecimalPlaces
		{
			get => decimalPlaces;
			set
			{
				decimalPlaces = value;
				OnPropertyChanged("DecimalPlaces");
			}
		}

		public String DriveName
		{
			get { return ((IScopeChannel3)channel).ParentDriveName; }
		}

		/// <summary>
		/// Plotted time of the last appended point, which is the drive time stamp plus
		/// bufferTimeBaseAdder.
		/// </summary>
		public TimeSpan LastTimeStampChart { get; set; }
		/// <summary>
		/// Raw drive time stamp of the last appended point, before any offset is applied.
		/// </summary>
		public TimeSpan LastTimeStampDrive { get; set; }

		public uint LineWidth
		{
			get
			{
				return channel.LineWidth;
			}
			set
			{
				channel.LineWidth = value;
				OnPropertyChanged("LineWidth");
			}
		}

		public bool LineWidthAdornerIsVisible
		{
			get => lineWidthAdornerIsVisible;
			set
			{
				lineWidthAdornerIsVisible = value;
				OnPropertyChanged("LineWidthAdornerIsVisible");
			}
		}

		public double Min
		{
			get
			{
				return channel.Min;
			}
			set
			{
				channel.Min = value;
				OnPropertyChanged("Min");
			}
		}

		public double Max
		{
			get
			{
				return channel.Max;
			}
			set
			{
				channel.Max = value;
				OnPropertyChanged("Max");
			}
		}

		public string Name
		{
			get
			{
				return channel.Name;
			}
			set
			{
				channel.Name = value;
				OnPropertyChanged("Name");
			}
		}

		public uint ParameterTag
		{
			get
			{
				return channel.ParameterTag;
			}
			set
			{
				channel.ParameterTag = value;
				OnPropertyChanged("ParameterTag");
			}
		}

		public uint ScopeId { get; set; }

		public bool ScopeCapturing
		{
			get => scopeCapturing;
			set
			{
				scopeCapturing = value;
			}
		}
		private bool scopeCapturing;

		/// <summary>
		/// Nullable form of the channel colour for the series' Stroke; assigning null keeps the
		/// current channel colour.
		/// </summary>
		public Color? Stroke
		{
			get
			{
				return channel.Color;
			}
			set
			{
				channel.Color = value ?? channel.Color;
				OnPropertyChanged("Stroke");
			}
		}

        public String ToolTip
        {
            get
            {
                return "Line Width " + LineWidth.ToString() + ". Click to change channel color and line width";
            }
        }

		public string Units { get => channel.Units; }
		public NumericAxis YAxis { get; set; }

		/// <summary>
		/// Steps run in this order because SetAxis writes to YAxis and uses driveName in the axis
		/// title, so both must be set before it is called.
		/// </summary>
		public ChannelDataVM(uint scopeId, IScopeChannel3 channel)
		{
			ScopeId = scopeId;
			this.channel = channel;
			this.driveName = channel.ParentDriveName;
			this.channel.ChannelChanged += Channel_ChannelChanged;
			LastTimeStampDrive = new TimeSpan(0);
			LastTimeStampChart = new TimeSpan(0);
			YAxis = new NumericAxis();
			SetAxis();
			this.PropertyChanged += ChannelDataVM_PropertyChanged;
			// NaN values appended by AddNullData are drawn as breaks in the line instead of being
			// joined.
			DrawNaNAs = LineDrawMode.Gaps;
			StyleKey = "ChannelStyles";
		}
		public System.Windows.Input.ICommand DecreaseLineWidthCommand
		{
			get
			{
				if (decreaseLineWidthCommand == null)
				{
					// The can-execute check stops LineWidth at 0, so the unsigned width never goes
					// below zero.
					decreaseLineWidthCommand = new RelayCommand(() => DecreaseLineWidth(), () => CanDecreaseLineWidth);
				}
				return decreaseLineWidthCommand;
			}
		}

		public void DecreaseLineWidth()
		{
			LineWidth = LineWidth - 1;
            OnPropertyChanged("ToolTip");
		}

		/// <summary>
		/// Disables the decrease command at zero, so DecreaseLineWidth never subtracts from an
		/// unsigned width of 0.
		/// </summary>
		public bool CanDecreaseLineWidth
		{
			get { return LineWidth != 0; }
		}

		public System.Windows.Input.ICommand IncreaseLineWidthCommand
		{
			get
			{
				if (increaseLineWidthCommand == null)
				{
					increaseLineWidthCommand = new RelayCommand(() => IncreaseLineWidth(), () => CanIncreaseLineWidth);
				}
				return increaseLineWidthCommand;
			}
		}

		public void IncreaseLineWidth()
		{
			LineWidth = LineWidth + 1;
            OnPropertyChanged("ToolTip");
		}

		/// <summary>
		/// Caps the width at 10; IncreaseLineWidth itself does no check, so the cap holds only when
		/// it is called through the command.
		/// </summary>
		public bool CanIncreaseLineWidth
		{
			get { return LineWidth < 10; }
		}

		public System.Windows.Input.ICommand QuickSetMinMaxCommand
		{
			get
			{
				if (quickSetMinMaxCommand == null)
				{
					quickSetMinMaxCommand = new RelayCommand<string>((minMaxString) => QuickSetMinMax(minMaxString));
				}
				return quickSetMinMaxCommand;
			}
		}

		/// <summary>
		/// Expects "min:max", for example "-10:10". Text that does not parse, or that has no second
		/// part, throws inside the try, and the catch leaves both limits unchanged.
		/// </summary>
		public void QuickSetMinMax(string minMaxString)
		{
			string[] strValues = minMaxString.Split(':');
            try
            {
                double minValue = double.Parse(strValues[0]);
                double maxValue = double.Parse(strValues[1]);
                // The order of assignment keeps Min at or below Max between the two steps. For
                // example, with the range 0..5 and the text "10:20", Max becomes 20 first and Min
                // becomes 10 second, so Min never rises above the old Max of 5.
                if (minValue > Max)
                {
                    Max = maxValue;
                    Min = minValue;
                }
                else
                {
                    Min = minValue;
                    Max = maxValue;
                }
            }
            catch
            { }

		}

		public bool CanQuickSetMinMax
		{
			get
			{
				return true;
			}
		}

		public System.Windows.Input.ICommand ShowChannelLineWidthAdornerCommand
		{
			get
			{
				if (showChannelLineWidthAdornerCommand == null)
				{
					showChannelLineWidthAdornerCommand = new RelayCommand(() => ShowChannelLineWidthAdorner(), () => CanShowChannelLineWidthAdorner);
				}
				return showChannelLineWidthAdornerCommand;
			}
		}

		public void ShowChannelLineWidthAdorner()
		{
			LineWidthAdornerIsVisible = !LineWidthAdornerIsVisible;
		}

		public bool CanShowChannelLineWidthAdorner
		{
			get { return true; }
		}

		public System.Windows.Input.ICommand ShowChannelMinMaxAdornerCommand
		{
			get
			{
				if (showChannelMinMaxAdornerCommand == null)
				{
					showChannelMinMaxAdornerCommand = new RelayCommand(() => ShowChannelMinMaxAdorner(), () => CanShowChannelMinMaxAdorner);
				}
				return showChannelMinMaxAdornerCommand;
			}
		}

		public void ShowChannelMinMaxAdorner()
		{
			ChannelMinMaxAdornerIsVisible = !ChannelMinMaxAdornerIsVisible;
		}

		public bool CanShowChannelMinMaxAdorner
		{
			get { return true; }
		}

		/// <summary>
		/// The handler unsubscribes before SetAxis and subscribes again after it, so writes SetAxis
		/// makes back to the channel (Stroke sets channel.Color) cannot re-enter this handler while
		/// it is still running.
		/// </summary>
		private void Channel_ChannelChanged(object sender, EventArgs e)
		{
			channel.ChannelChanged -= Channel_ChannelChanged;
			SetAxis();
			channel.ChannelChanged += Channel_ChannelChanged;
		}

        private void ChannelDataVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Hiding the series collapses its axis as well, so the axis stops taking up space
			// beside the chart.
			if (e.PropertyName == "IsVisible")
			{
				YAxis.Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void YAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
		{
			if (!handlingVisibleRangeChange)
			{
				handlingVisibleRangeChange = true;
				handlingVisibleRangeChange = false;
			}
		}

		private void SetMinMax(IRange visibleRange)
		{
			if (visibleRange != null)
			{
				this.Min = (double)visibleRange.Min;
				this.Max = (double)visibleRange.Max;
			}
		}

        /// <summary>
        /// Rebuilds all axis and series styling from the current channel state. VisibleRangeChanged
        /// is detached for the whole rebuild and re-attached at the end, so the range changes made
        /// here do not reach the handler.
        /// </summary>
        private void SetAxis()
        {
            this.PointMarker = new CrossPointMarker() { Width = 1, Height = 1, Stroke = channel.Color, StrokeThickness = 1 };
            YAxis.VisibleRangeChanged -= YAxis_VisibleRangeChanged;
            Stroke = channel.Color;
            StrokeThickness = (int)channel.LineWidth;
            // The axis id is "scopeId.channelIndex", for example "2.3". Assigning the same id to
            // YAxisId binds this series to its own axis.
            YAxis.Id = this.ScopeId.ToString() + "." + channel.Index.ToString();
            this.YAxisId = YAxis.Id;
            // The parameter tag is padded to four digits, so tag 42 gives a title such as "Drive1
            // : 0042 Speed".
            YAxis.AxisTitle = driveName + " : " + channel.ParameterTag.ToString("0000") + " " + channel.Name;
            YAxis.BorderBrush = ColorBrush;

            if (channel.AutoScale)
            {
                YAxis.AutoRange = AutoRange.Always;
            }
            else
            {
                // With auto-scale off, the axis keeps the channel's Min and Max as a fixed range,
                // and a range object is created first if the axis has none.
                YAxis.AutoRange = AutoRange.Never;
                if (YAxis.VisibleRange == null)
                {
                    YAxis.VisibleRange = new DoubleRange();
                }
                YAxis.VisibleRange.SetMinMax(Min, Max);
            }
            if (!String.IsNullOrEmpty(channel.Units))
            {
                YAxis.AxisTitle = YAxis.AxisTitle + " (" + channel.Units + ")";
            }
            YAxis.StrokeThickness = 1;
            YAxis.BorderBrush = new SolidColorBrush(channel.Color);
            YAxis.BorderThickness = new Thickness(4, 3, 2, 3);
            YAxis.AxisAlignment = AxisAlignment.Left;
            YAxis.Margin = new Thickness(0, 0, 1, 0);
            // The cursor label shows up to seven decimals followed by the units in single quotes,
            // which makes the format treat them as literal text.
            YAxis.CursorTextFormatting = "0.#######" + " " + "'" + Units + "'";
            YAxis.TextFormatting = "0.#######";
            // All bound channel properties are re-announced because the channel may have changed
            // any of them.
            this.OnPropertyChanged("AutoZoom");
            this.OnPropertyChanged("ChannelNo");
            this.OnPropertyChanged("Max");
            this.OnPropertyChanged("Min");
            this.OnPropertyChanged("ParameterTag");
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("Units");
            this.OnPropertyChanged("YAxis");
            this.OnPropertyChanged("Color");
            this.OnPropertyChanged("ColorBrush");
            this.OnPropertyChanged("LineWidth");
            YAxis.VisibleRangeChanged += YAxis_VisibleRangeChanged;
        }

        /// <summary>
        /// Returns the time offset and both last-timestamp records to zero. Call it before a new
        /// capture so that the plotted times start again from the drive's own time stamps.
        /// </summary>
        internal void Reset()
        {
            bufferCounter = 1;
            bufferTimeBaseAdder = new TimeSpan(0, 0, 0, 0);
            LastTimeStampChart = new TimeSpan(0, 0, 0, 0);
            LastTimeStampDrive = new TimeSpan(0, 0, 0, 0);
        }
        private Boolean firstValueFlag;
        /// <summary>
        /// Does nothing if chartData is null. Any failure, such as DataSeries not being the
        /// expected type, is swallowed, so a bad sample is dropped without being reported.
        /// </summary>
        public void AddSeriesData(IChartDataObject chartData, Boolean prefixWithNull, Boolean firstValue)
        {
            if (chartData == null) { return; }

            try
            {
                if (firstValue) { firstValueFlag = true; }

                // When prefixWithNull is set, a NaN point is appended just before the sample, so
                // the line breaks instead of joining the new point to the previous data.
                if (prefixWithNull)
                {
                    AddNullData();
                }
                TimeSpan adjustedTimeStamp = chartData.TimeStamp.Add(bufferTimeBaseAdder);
                ((XyDataSeries<TimeSpan, double>)this.DataSeries).Append(adjustedTimeStamp, (double)chartData.Value);
                this.LastTimeStampChart = adjustedTimeStamp;
                this.LastTimeStampDrive = chartData.TimeStamp;

            }
            catch { }
        }

        /// <summary>
        /// Appends NaN one tick (100 ns) after the last X value so the gap sorts just after the
        /// existing data; on an empty series nothing is appended.
        /// </summary>
        internal void AddNullData()
        {
            int count = this.DataSeries.XValues.Count;
            if (count > 0)
            {
                TimeSpan lastTimeStamp = (TimeSpan)this.DataSeries.XValues[count - 1];
                lastTimeStamp = lastTimeStamp.Add(new TimeSpan(1));
                ((XyDataSeries<TimeSpan, double>)this.DataSeries).Append(lastTimeStamp, Double.NaN);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            if (this.DataSeries != null)
            {
                // Setting the FIFO capacity to zero before clearing releases the series' ring
                // buffer as well as its points.
                this.DataSeries.FifoCapacity = 0;
                this.DataSeries.Clear();
            }
            channel.ChannelChanged -= Channel_ChannelChanged;
            YAxis.VisibleRangeChanged -= YAxis_VisibleRangeChanged;
            this.PropertyChanged -= ChannelDataVM_PropertyChanged;
        }

        #endregion //IDisposable
    }
}

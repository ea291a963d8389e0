/*
 * Holds the state behind a scope chart: one ChannelDataVM per channel, each with its own
 * XyDataSeries<TimeSpan, double> and Y axis, and one TimeSpanAxis for time that all channels
 * share. ReadScopeData asks the multi-drive scope object to read a file, rebuilds the channels
 * from its ChannelCollection through InitializeChannels, appends the returned points to the series
 * in the same order, and then schedules ZoomExtentsAll on a short dispatcher timer. The time
 * window setting and the X axis visible range drive each other: changing TimeWindowSecs moves the
 * axis, and while ShowTimeWindow is on, axis changes write back into TimeWindowSecs. Commands are
 * created on first use and pass the chart visual or the series data to the print and export
 * service, and SaveScopeData hands the series back in the order of the channels.
 */
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AC30Scope.ViewModels
{
    class DriveScopeViewerVM :  INotifyPropertyChanged, IDriveScopeVM, IDisposable
    {

        /// <summary>
        /// Dispose this object
        /// </summary>
        public void Dispose()
        {

            if (multiDriveScope != null)
            {
                multiDriveScope = null;
            }
            // Unhooks the handler added in the constructor, so the axis no longer calls back into
            // this instance; the scope reference is dropped as well, so reading, saving or
            // building channels must not run after Dispose.
            XAxis.VisibleRangeChanged -= XAxis_VisibleRangeChanged;
        }

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only by CloseViewer, with this instance as sender and empty routed event args.
        /// </summary>
        public event RoutedEventHandler RequestClose;
        #endregion Public Events

        #region Data 


        /// <summary>
        /// Row type for the spreadsheet export: ExportChartToExcel creates one per X value with a
        /// null value and fills Value in a second pass. Seconds is computed once in the
        /// constructor, so later changes to TimeStamp do not update it; e.g. a time stamp of 1.5 s
        /// gives Seconds 1.5.
        /// </summary>
        internal class TmpCharData : IChartDataObject
        {
            public TimeSpan TimeStamp { get; set; }
            public double Seconds { get; set; }
            public float? Value { get; set; }

            public TmpCharData(TimeSpan timeStamp, float? value)
            {
                this.TimeStamp = timeStamp;
                this.Seconds = this.TimeStamp.TotalSeconds;
                this.Value = value;
            }
        }


        /// <summary>
        /// Created once from the project archive factory in the constructor; it supplies
        /// ChannelCollection and Scopes and is cast to other interfaces to read and save files.
        /// </summary>
        private IMultiDriveScope multiDriveScope;
        private IWpfPrintAndExportService printService;
        private bool xAxisDragEnabled;
        private bool yAxisDragEnabled;


        /// <summary>
        /// The field is readonly, so ReadScopeData clears and refills this same instance instead of
        /// replacing it, and anything bound to ChannelDataVMCollection stays attached to it.
        /// </summary>
        private readonly ThreadSafeObservableCollection<ChannelDataVM> channelDataVMCollection = new ThreadSafeObservableCollection<ChannelDataVM>();
        /// <summary>
        /// Encapsulation of chart channel view model data. An Observable collection to make it bindable to collection controls. Thread safe to simplify
        /// the chart updating. 
        /// </summary>
        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get { return this.channelDataVMCollection; }
        }

        private string chartTitle = "AC30 Scope";
        /// <summary>
        /// Title for the Chart
        /// </summary>
        public string ChartTitle
        {
            get { return this.chartTitle; }
            set
            {
                this.chartTitle = value;
                this.OnPropertyChanged("ChartTitle");
            }
        }

        /// <summary>
        /// If isRubberBandZoom is unchecked, then the Mouse wheel is enabled for zooming. 
        /// </summary>
        public bool IsMouseWheelZoom
        {
            // Always the inverse of IsRubberBandZoom; it has no setter, so its change notice is
            // raised by the IsRubberBandZoom setter.
            get { return !this.IsRubberBandZoom; }
        }
        public bool IsMultiScope
        {
            get { return false; }
        }

        private bool isRubberBandZoom = false;
        /// <summary>
        /// Controls if Mouse wheel or Rubber band zooming is used to zoom on the chart
        /// </summary>
        public bool IsRubberBandZoom
        {
            get
            { return this.isRubberBandZoom; }
            set
            {
                this.isRubberBandZoom = value;
                this.OnPropertyChanged("IsRubberBandZoom");
                // Raised as well because IsMouseWheelZoom is derived from this flag and would
                // otherwise show a stale value to bindings.
                this.OnPropertyChanged("IsMouseWheelZoom");
            }
        }

        private bool showCrossHairs = false;

        /// <summary>
        /// Show cross hairs on the scope
        /// </summary>
        public bool ShowCrossHairs
        {
            get { return this.showCrossHairs; }
            set
            {
                this.showCrossHairs = value;
                this.OnPropertyChanged("ShowCrossHairs");
            }
        }

        /// <summary>
        /// Only one TimeSpanAxis instance exists for the life of this object; the constructor sets
        /// its formats and range handler, and Dispose removes the handler.
        /// </summary>
        public TimeSpanAxis XAxis { get => this.xAxis; }
        /// <summary>
        /// Collection of Y axes for each of the attached channels to the drive, used for the Chart view
        /// </summary>
        public ThreadSafeAxisCollection YAxes
        { get { return this.yAxes; } set { this.yAxes = value; this.OnPropertyChanged("YAxes"); } }
        /// <summary>
        /// Starts true, but a successful ReadScopeData ends with ZoomExtentsAll("All"), which
        /// switches it off, so the window is off after every load until it is turned on again.
        /// </summary>
        private bool showTimeWindow = true;
        /// <summary>
        /// Toggle button to show using the time window selector
        /// </summary>
        public bool ShowTimeWindow
        {
            get { return this.showTimeWindow; }
            set
            {
                this.showTimeWindow = value;

                // The field is already false when ZoomExtentsAll runs, so ZoomExtentsAll does not
                // set this property again and the calls do not loop; turning the window on instead
                // fits the X axis to the last TimeWindowSecs of data.
                if (!this.showTimeWindow)
                {
                    ZoomExtentsAll("All");
                }
                else
                {
                    SetTimeBaseExtent(ShowTimeWindow);
                }
                this.OnPropertyChanged("ShowTimeWindow");
            }
        }

        /// <summary>
        /// Width of the sliding window in seconds; e.g. with 30 and the last sample at 00:02:00,
        /// SetTimeBaseExtent shows 00:01:30 to 00:02:00.
        /// </summary>
        private double timeWindowSecs = 30;

        /// <summary>
        /// Returns/Sets the value for the Time Window selector
        /// </summary>
        public double TimeWindowSecs
        {
            get { return this.timeWindowSecs; }
            set
            {
                // Stored before SetTimeBaseExtent runs, because that method reads TimeWindowSecs
                // to build the new range.
                this.timeWindowSecs = value;
                if (ShowTimeWindow)
                {
                    // if the user has enable the time window selector, then adjust the x axis to match
                    this.SetTimeBaseExtent(this.ShowTimeWindow);
                }
                this.OnPropertyChanged("TimeWindowSecs");
            }
        }


        /// <summary>
        /// When the x axis is changed, indirectly via various means, update the Time window setting 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void XAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            // While the window is shown, any pan or zoom turns into a new window width, and the
            // TimeWindowSecs setter then re-anchors the range at the last sample; e.g. dragging to
            // 00:00:10–00:00:25 with the last sample at 00:01:00 sets 15 s and shows
            // 00:00:45–00:01:00.
            if (this.ShowTimeWindow)
            {
                this.TimeWindowSecs = ((TimeSpan)e.NewVisibleRange.Diff).TotalSeconds;
            }
        }


        private TimeSpanAxis xAxis = new TimeSpanAxis();


        /// <summary>
        /// Changes the configuration of the X Axis to allow for manual dragging on the chart area
        /// </summary>
        public bool XAxisDragEnabled
        {
            get { return this.xAxisDragEnabled; }
            set
            {
                this.xAxisDragEnabled = value;
                this.OnPropertyChanged("XAxisDragEnabled");
            }
        }

        /// <summary>
        /// One axis per channel: InitializeChannels adds them in channel order, and ReadScopeData
        /// removes each old channel's axis before the channels are rebuilt.
        /// </summary>
        private ThreadSafeAxisCollection yAxes = new ThreadSafeAxisCollection();


        /// <summary>
        /// Changes the configuration of each of the Y Axis to allow for manual dragging on the chart area
        /// </summary>
        public bool YAxisDragEnabled
        {
            get { return this.yAxisDragEnabled; }
            set
            {
                this.yAxisDragEnabled = value;
                this.OnPropertyChanged("YAxisDragEnabled");
            }
        }

        /// <summary>
        /// Kept for the life of the object; ZoomExtentsAll calls AnimateZoomExtentsX on it with a
        /// 500 ms animation.
        /// </summary>
        private readonly SciChart.Charting.ViewportManagers.IViewportManager _viewportManager = new CustomViewPortManager();
        /// <summary>
        /// This view model allows us to have a handle on the scichart viewport so we can aninmate 'zoom extents'
        /// </summary>
        public SciChart.Charting.ViewportManagers.IViewportManager ViewportManager
        {  get => _viewportManager; }


        #endregion



        #region Construction

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="projectArchiveSvcFactoryProvider"></param>
        /// <param name="printService"></param>
        public DriveScopeViewerVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider, IWpfPrintAndExportService printService)
        {
            this.printService = printService;
            // The scope object is created once per view model, so every read and save goes through
            // the same instance.
            this.multiDriveScope = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateMultiDriveScope();
            // Tick labels and cursor text use the same format with literal h, m, s and ms markers;
            // e.g. 1 min 5.25 s is shown as 00h:01m:05s.250ms.
            this.XAxis.TextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";
            this.XAxis.CursorTextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";
            this.XAxis.VisibleRangeChanged += XAxis_VisibleRangeChanged;
        }

        /// <summary>
        /// Event handler for when the scope channels have been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriveScopeVM_ScopeChannelsChanged(object sender, EventArgs e)
        {
            // Only re-announces YAxes; the axis collection itself is not changed here.
            this.OnPropertyChanged("YAxes");
        }


        #endregion Construction

        #region Private Methods 

        /// <summary>
        /// Set the X axis time range (extent).
        /// If in Time base mode, then the X range (maximium) is updated and the visible extent is set to the Time base value
        /// </summary>
        /// <param name="useTimeWindows"></param>
        private void SetTimeBaseExtent(bool useTimeWindows)
        {
            // Does nothing when there are no channels or the first series is empty; the first
            // channel's series stands for the time base of every channel.
            if (this.ChannelDataVMCollection.Count > 0)
            {
                // InitializeChannels always creates XyDataSeries<TimeSpan, double>, so this
                // as-cast yields the series itself.
                IXyDataSeries<TimeSpan, double> ds = this.ChannelDataVMCollection[0].DataSeries as IXyDataSeries<TimeSpan, double>;
                if (useTimeWindows)
                {
                    if (ds.HasValues)
                    {
                        TimeSpan last = ds.XValues.Last();
                        // The window ends at the last sample and reaches back TimeWindowSecs; e.g.
                        // last at 00:00:50 with 30 s gives 00:00:20 to 00:00:50. The start is not
                        // clamped, so 10 s of data with a 30 s window starts the range at -20 s.
                        TimeSpan first = new TimeSpan(last.Ticks - TimeSpan.FromSeconds(this.TimeWindowSecs).Ticks);
                        this.XAxis.VisibleRange = new TimeSpanRange(first, last);
                    }
                }
                else
                {
                    if (ds.HasValues)
                    {
                        TimeSpan last = ds.XValues.Last();
                        TimeSpan first = ds.XValues.First();
                        // Integer tick division and the uint cast round the width down to whole
                        // seconds; e.g. 12.7 s of data sets TimeWindowSecs to 12.
                        this.TimeWindowSecs = (uint)((last.Ticks - first.Ticks) / TimeSpan.TicksPerSecond);
                        this.XAxis.VisibleRange = new TimeSpanRange(first, last);
                    }
                }
            }
        }

        #endregion Private Methods

        #region Public Commands 

        #region Close Viewer Command

        private RelayCommand closeViewerCommand;

        /// <summary>
        /// Command to Close the Viewer Window
        /// </summary>
        public ICommand CloseViewerCommand
        {
            get
            {
                if (this.closeViewerCommand == null)
                {
                    // Created on first access and reused afterwards; it can always execute.
                    this.closeViewerCommand = new RelayCommand(
                        () => this.CloseViewer(),
                        () => this.CanCloseViewer
                        );
                }
                return this.closeViewerCommand;
            }
        }

        //The close event handler
        public void CloseViewer()
        {
            // Does nothing when no handler is attached.
            if (this.RequestClose != null)
            {
                this.RequestClose(this, new RoutedEventArgs());
            }
        }

        private bool CanCloseViewer { get { return true; } }
        #endregion Close Viewer Command

        #region Chart ZoomExtents

        private RelayCommand<string> zoomExtendsAllCommand;

        public ICommand ZoomExtentsAllCommand
        {
            get
            {
                if (this.zoomExtendsAllCommand == null)
                {
                    this.zoomExtendsAllCommand = new RelayCommand<string>(
                        direction => this.ZoomExtentsAll(direction)
                        );
                }
                return this.zoomExtendsAllCommand;
            }
        }

        /// <summary>
        /// Accepts "All", "X" or "Y"; any other string only turns the time window off and leaves
        /// the axes as they are.
        /// </summary>
        public void ZoomExtentsAll(string direction)
        {
            // Zooming overrides the sliding window; when it was on, the setter itself calls
            // ZoomExtentsAll("All") before this call goes on, so e.g. "X" with the window on first
            // zooms every axis and then animates X again.
            if (this.ShowTimeWindow)
            {
                this.ShowTimeWindow = false;
            }

            if (direction == "All")
            {
                this.ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));
                foreach (ChannelDataVM cm in this.ChannelDataVMCollection)
                {
                    IRange rng = cm.YAxis.GetMaximumRange();
                    // Auto-zoom channels take the axis maximum range; other channels keep their
                    // own Min and Max and fall back to the maximum range only when no visible
                    // range is set yet.
                    if (cm.AutoZoom)
                    {
                        cm.YAxis.VisibleRange = rng;
                    }
                    else
                    {
                        if (cm.YAxis.VisibleRange == null)
                        {
                            cm.YAxis.VisibleRange = rng;
                        }
                        else
                        {
                            // Writes Max and Min onto the existing range object instead of
                            // assigning a new range.
                            cm.YAxis.VisibleRange.Max = cm.Max;
                            cm.YAxis.VisibleRange.Min = cm.Min;
                        }
                    }
                }
            }
            else if (direction == "X")
            {
                this.ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));
            }
            else
            {
                if (direction == "Y")
                {
                    foreach (ChannelDataVM cm in this.ChannelDataVMCollection)
                    {
                        IRange rng = cm.YAxis.GetMaximumRange();
                        if (cm.AutoZoom)
                        {
                            cm.YAxis.VisibleRange = rng;
                        }
                        else
                        {
                            // For manual channels, Y only widens the visible range to cover the
                            // data; e.g. visible 0..100 with data -5..80 becomes -5..100. Both
                            // ranges are compared as double.
                            if ((double)rng.Max > (double)cm.YAxis.VisibleRange.Max)
                            {
                                cm.YAxis.VisibleRange.Max = rng.Max;
                            }
                            if ((double)rng.Min < (double)cm.YAxis.VisibleRange.Min)
                            {
                                cm.YAxis.VisibleRange.Min = rng.Min;
                            }
                        }
                    }
                }
            }
        }

        #endregion Chart ZoomExtents


        #region Printing Actions
        private RelayCommand<object> printChartCommand;

        public ICommand PrintChartCommand
        {
            get
            {
                if (this.printChartCommand == null)
                {
                    this.printChartCommand = new RelayCommand<object>(
                        chart => this.PrintChart(chart)
                        );
                }
                return this.printChartCommand;
            }
        }

        public void PrintChart(object visual)
        {
            // Passes the visual given as command parameter straight to the print service.
            this.printService.Print(visual);
        }

        private RelayCommand<object> exportChartToBitmapCommand;

        public ICommand ExportChartToBitmapCommand
        {
            get
            {
                if (this.exportChartToBitmapCommand == null)
                {
                    this.exportChartToBitmapCommand = new RelayCommand<object>(
                        chart => this.ExportChartToBitmap(chart)
                        );
                }
                return this.exportChartToBitmapCommand;
            }
        }

        public void ExportChartToBitmap(object visual)
        {
            // Makes the same service call as ExportChartToClipboard; the flag is false here and
            // true there.
            this.printService.ExportElementToBitmap(visual, false);
        }

        private RelayCommand<object> exportChartToClipboardCommand;

        public ICommand ExportChartToClipboardCommand
        {
            get
            {
                if (this.exportChartToClipboardCommand == null)
                {
                    this.exportChartToClipboardCommand = new RelayCommand<object>(
                        chart => this.ExportChartToClipboard(chart)
                        );
                }
                return this.exportChartToClipboardCommand;
            }
        }

        public void ExportChartToClipboard(object visual)
        {
            this.printService.ExportElementToBitmap(visual, true);
        }


        private RelayCommand exportChartToExcelCommand;

        public ICommand ExportChartToExcelCommand
        {
            get
            {
                if (this.exportChartToExcelCommand == null)
                {
                    this.exportChartToExcelCommand = new RelayCommand(
                        () => this.ExportChartToExcel(),
                        () => this.CanExportChartToExcel
                        );
                }
                return this.exportChartToExcelCommand;
            }
        }

        public void ExportChartToExcel()
        {
            // Builds one named list of rows per channel for the spreadsheet service, keyed by
            // drive, channel name and units.
            Dictionary<string,List<IChartDataObject>> data = new Dictionary<string, List<IChartDataObject>> ();
            foreach (ChannelDataVM vm in this.ChannelDataVMCollection)
            {
                List<IChartDataObject> itemData = new List<IChartDataObject>();
                // First pass: one row per X value, with its value still null.
                foreach (var timespan in (vm.DataSeries as IXyDataSeries<TimeSpan, double>).XValues)
                {
                    itemData.Add(new TmpCharData(timespan, null));
                }

                int timeIndex = 0;
                // Second pass fills values by position, so row i gets Y value i; this relies on
                // the series holding as many Y values as X values, and each double is narrowed to
                // float.
                foreach (var value in (vm.DataSeries as IXyDataSeries<TimeSpan, double>).YValues)
                {
                    itemData[timeIndex].Value = (float)value;
                    timeIndex++;
                }

                // e.g. drive D1, channel Speed, units rpm gives "D1:Speed (rpm)"; without units
                // the key is "D1:Speed".
                string name = vm.DriveName + ":" + vm.Name + (!string.IsNullOrEmpty(vm.Units) ? " (" + vm.Units + ")" : string.Empty);
                if (data.ContainsKey(name))
                {
                    // A repeated key gets the channel number appended, e.g. "D1:Speed (rpm)3"; if
                    // that key is also taken, Dictionary.Add throws ArgumentException.
                    name += vm.ChannelNo;
                }
                data.Add(name, itemData);
            }
            this.printService.ExportToExcel(data);
        }


        private bool CanExportChartToExcel { get { return true; } }

        #endregion Printing Actions

        #region Read/Save Scope Data

        private RelayCommand readScopeDataCommand;

        public ICommand ReadScopeDataCommand
        {
            get
            {
                if (this.readScopeDataCommand == null)
                {
                    this.readScopeDataCommand = new RelayCommand(
                        () => this.ReadScopeData(),
                        () => this.CanReadScopeData
                        );
                }
                return this.readScopeDataCommand;
            }
        }

        /// <summary>
        /// Reads the scope file data and fills out the data arrays to display on the chart
        /// </summary>
        public bool ReadScopeData()
        {
            DispatcherTimer timer;
            string appTitle;

            // The read comes first; a null or empty title means no data was loaded, so the current
            // channels stay as they are and false is returned.
            IEnumerable<IEnumerable<IChartDataObject>> result = ((IMultiDriveScope1)this.multiDriveScope).ReadScopeDataFromFile(out appTitle);

            // Runs once: stops the timer, then zooms every axis to its full extent, which also
            // turns the time window off.
            void OnTimerTick(object sender, EventArgs args)
            {
                timer.Stop();
                ZoomExtentsAll("All");
                timer = null;
            }
            if (!string.IsNullOrEmpty(appTitle))
            {
                this.ChartTitle = appTitle;

                // Each old channel's Y axis is removed and its series cleared before the
                // collection is emptied, so YAxes keeps no axis for a channel that is gone.
                foreach (var vm in this.ChannelDataVMCollection)
                {
                    this.YAxes.Remove(vm.YAxis);
                    vm.DataSeries.Clear();
                    vm.Reset();
                }
                this.ChannelDataVMCollection.Clear();

                // Channels are rebuilt from the scope's ChannelCollection in its order, and the
                // file data below is matched to them by position only.
                this.InitializeChannels();
                if (result.Count() > 0)
                {
                    foreach (var chart in channelDataVMCollection)
                    {
                        chart.DataSeries.Clear();
                        chart.Reset();
                    }

                    // The c-th result sequence goes to the c-th channel; sequences beyond the
                    // channel count are skipped and channels without data stay empty, e.g. 3
                    // sequences and 2 channels fill only the first two.
                    int c = 0;
                    foreach (var item in result)
                    {
                        if (channelDataVMCollection.Count > c)
                        {
                            foreach (var data in item)
                            {
                                (channelDataVMCollection[c].DataSeries as XyDataSeries<TimeSpan, double>).Append(data.TimeStamp, (double)data.Value);
                            }
                        }
                        c++;
                    }

                    // Notify the list property that the selected points collection has been 'updated'
                    this.OnPropertyChanged("ChannelDataVMCollection");
                }

                // The zoom is deferred to a 10 ms DispatcherTimer tick instead of being called
                // here; the tick runs on this thread's dispatcher, so the handler attached just
                // after Start is in place before it can fire.
                timer = new DispatcherTimer();
                //Set the interval of the time
                timer.Interval = TimeSpan.FromSeconds(0.01);
                timer.Start();
                timer.Tick += OnTimerTick;


                // True even when the file held no sequences; the channels are then rebuilt with
                // empty series.
                return true;
            }
            return false;
        }

        internal void InitializeChannels()
        {
            // Each channel object gets its position (0, 1, 2 ...) written into Index, the same
            // order in which ReadScopeData fills the series.
            uint count = 0;
            foreach (IScopeChannel3 channel in multiDriveScope.ChannelCollection)
            {
                channel.Index = count;
                ChannelDataVM vm = new ChannelDataVM(1, channel);
                vm.DataSeries = new XyDataSeries<TimeSpan, double>();
                // shorten the series name to create more screen real estate
                vm.DataSeries.SeriesName = channel.ParentDriveName + ":" + channel.Name + (string.IsNullOrEmpty(channel.Units) ? string.Empty : "(" + channel.Units + ")");
                // Auto resampling lets SciChart reduce the points it draws for long recordings.
                vm.ResamplingMode = SciChart.Data.Numerics.ResamplingMode.Auto;
                this.ChannelDataVMCollection.Add(vm);
                // The channel's axis joins YAxes at the same position the channel takes in the
                // collection.
                this.YAxes.Add(vm.YAxis);
                count++;
            }
        }




        private bool CanReadScopeData { get { return true; } }
        #endregion Read/Save Scope Data



        private RelayCommand saveScopeDataCommand;

        public ICommand SaveScopeDataCommand
        {
            get
            {
                if (this.saveScopeDataCommand == null)
                {
                    this.saveScopeDataCommand = new RelayCommand(
                        () => this.SaveScopeData(),
                        () => this.CanSaveScopeData
                        );
                }
                return this.saveScopeDataCommand;
            }
        }

        public void SaveScopeData()
        {
            // xValues[i] and yValues[i] always belong to the same channel, so the two lists run in
            // parallel.
            List<IList> xValues = new List<IList>();
            List<IList> yValues = new List<IList>();
            // The viewer's scope object holds no scopes, only the ChannelCollection it read; the
            // channels are saved in the order InitializeChannels built them from it, which is the
            // order of the channel setup written beside the data.
            foreach (var vm in this.ChannelDataVMCollection)
            {
                xValues.Add(vm.DataSeries.XValues);
                yValues.Add(vm.DataSeries.YValues);
            }

            ((IMultiDriveScope2)this.multiDriveScope).SaveScopeDataToFile(xValues, yValues);

        }

        private bool CanSaveScopeData { get { return true; }}



        #endregion Public Commands

        #region Notify Property Changed Boiler Plate

        /// <summary>
        /// The name must match the property name exactly, or bindings to that property are not
        /// refreshed.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion Notify Property Changed Boiler Plate  




    }
}

/*
 * Serves as the view model for a chart that shows live data from one or more drive scopes on a
 * shared time axis. It owns a multi-drive scope object, one DriveScopeVM per added drive, a flat
 * list of all their channels and a combined Y-axis collection. Its commands start, pause and stop
 * capture, add and remove scopes, zoom, print, export and save. Captured data arrives through the
 * DataCaptured event, is queued onto the UI dispatcher and is appended channel by channel through
 * the flat list, whose order is scope order, then channel order. After each batch the X axis shows
 * either a sliding window of TimeWindowSecs ending at the newest point or the whole capture, and
 * RequestClose is raised once no scopes remain.
 */
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;
using AC30Scope.Views;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Collections.ObjectModel;
using SciChart.Charting.Visuals;
using Seldelio.DctEthernetComms.Common;
using SciChart.Charting.Model.DataSeries;
using System.Globalization;
using System.Collections;
using System.Windows.Threading;
using SciChart.Charting.ViewportManagers;

namespace AC30Scope.ViewModels
{
    internal class DriveScopeCollectionVM : ViewModelBase, IDriveScopeVM, IDisposable
    {
        #region Class Variables
        
        /// <summary>
        /// Cached flat list of every scope's channels. It is filled lazily by the
        /// ChannelDataVMCollection getter and emptied whenever the set of scopes changes, so its
        /// indexes line up with the order of the data groups.
        /// </summary>
        private readonly ThreadSafeObservableCollection<ChannelDataVM> channelDataVMCollection = new ThreadSafeObservableCollection<ChannelDataVM>();
        /// <summary>
        /// One view model per drive scope, kept in the order the scopes were added. The flat
        /// channel list and the Y-axis collection are both built from it.
        /// </summary>
        private readonly ThreadSafeObservableCollection<DriveScopeVM> driveScopeViewModels = new ThreadSafeObservableCollection<DriveScopeVM>();

        /// <summary>
        /// Single time axis shared by all scopes. Its visible range is driven by SetTimeBaseExtent
        /// and by the zoom commands.
        /// </summary>
        private TimeSpanAxis xAxis = new TimeSpanAxis();

        /// <summary>
        /// Holds the Y axes of every DriveScopeVM, merged by AddCollection and split out again by
        /// RemoveCollection as scopes come and go.
        /// </summary>
        private ThreadSafeAxisCollection yAxes = new ThreadSafeAxisCollection();

        private readonly IViewportManager _viewportManager = new CustomViewPortManager();

        private bool showTimeWindow = true;
        /// <summary>
        /// Width of the sliding time window in seconds. It is also overwritten when the user pans
        /// or zooms while the window is shown, and set to the whole capture length when it is not.
        /// </summary>
        private double timeWindowSecs = 30;
        private string chartTitle = "Drive Scope";

        #region Relay Commands
        private RelayCommand startCaptureCommand;
        private RelayCommand stopCaptureCommand;
        private RelayCommand pauseCaptureCommand;
        private RelayCommand showAddScopeCommand;
        private RelayCommand<DriveScopeVM> removeScopeCommand;
        private RelayCommand closeAllCommand;
        private RelayCommand readScopeDataCommand;
        private RelayCommand saveScopeDataCommand;
        private RelayCommand<string> zoomExtendsCommand;
        private RelayCommand<string> zoomExtendsAllCommand;
        private RelayCommand<object> printChartCommand;
        private RelayCommand<object> exportChartToBitmapCommand;
        private RelayCommand<object> exportChartToClipboardCommand;
        private RelayCommand exportChartToExcelCommand;
        private RelayCommand createSpecialScopeVariablesFileCommand;
        #endregion

        #region Protected Varaibles
        private IDriveBrowser driveBrowser;
        private IMultiDriveScope multiDriveScope;
        private IWpfPrintAndExportService printService;
        private IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        private DriveScanVM driveScanVM;

        /// <summary>
        /// Tells StartScope whether to resume, which keeps the data and inserts break points, or to
        /// start a fresh capture, which clears everything.
        /// </summary>
        private bool isPaused = false;
        private bool isRubberBandZoom = false;
        private bool showCrossHairs;
        private bool xAxisDragEnabled;
        private bool yAxisDragEnabled;

        /// <summary>
        /// True until the first data batch after a fresh start has been processed. While it is set,
        /// no gap check is made against old timestamps.
        /// </summary>
        private bool startOfCapture = true;
        private DriveScopeVM selectedDriveScopeVM;

        /// <summary>
        /// Gap in milliseconds between a channel's last charted point and the first point of a new
        /// batch. Any larger gap makes AddSeriesData receive addNull as true. Example: last point
        /// at 1000 ms and new point at 1080 ms gives a gap of 80, so addNull is true. A new point
        /// at 1030 ms gives 30, so it is false.
        /// </summary>
        private readonly double gapToleranceForAddingNull = 50;

        private bool showAllChannels;
        #endregion
        #endregion

        #region Event Definition
        /// <summary>
        /// Raised when no scopes remain after an add dialog, a removal or CloseAll. The owning view
        /// uses it to close.
        /// </summary>
        public event RoutedEventHandler RequestClose;
        public event RoutedEventHandler OnScopeAdded;
        #endregion

        #region Public Properties
        public string ChartTitle { get { return chartTitle; } set { chartTitle = value; OnPropertyChanged("ChartTitle"); } }
        public ObservableCollection<DriveScopeVM> DriveScopeViewModels { get { return driveScopeViewModels; } }

        public bool IsMouseWheelZoom
        {
            // Mouse-wheel zoom and rubber-band zoom are exclusive, so this is just the inverse of
            // IsRubberBandZoom. That property's setter raises the change notification for both.
            get { return !IsRubberBandZoom; }
        }
        /// <summary>
        /// True only with two or more scopes. It is re-notified after every add and removal.
        /// </summary>
        public bool IsMultiScope { get { return multiDriveScope.Scopes.Count > 1; } }

        public bool IsPaused { get { return isPaused; } set { isPaused = value; OnPropertyChanged("IsPaused"); } }
        public bool IsRubberBandZoom
        {
            get { return isRubberBandZoom; }
            set
            {
                isRubberBandZoom = value;
                OnPropertyChanged("IsRubberBandZoom");
                OnPropertyChanged("IsMouseWheelZoom");
            }
        }
        /// <summary>
        /// Read straight from the multi-drive scope, so its change notification is raised by hand
        /// when capture starts or stops.
        /// </summary>
        public bool PTPEnabled
        {
            get => multiDriveScope.IsPTPLocked;
        }

        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get
            {
                // The flat list is built lazily from each scope's channels in scope order and
                // channel order. Clearing it makes it rebuild on next read, after scopes are added
                // or removed. The data handler and InsertNullAfterPause depend on this order.
                if (channelDataVMCollection.Count == 0)
                {
                    foreach (DriveScopeVM driveScopeVM in DriveScopeViewModels)
                    {
                        foreach (ChannelDataVM channelDataVM in driveScopeVM.ChannelDataVMCollection)
                        {
                            channelDataVMCollection.Add(channelDataVM);
                        }
                    }
                }
                return channelDataVMCollection;
            }
        }

        public bool ScopeCapturing => multiDriveScope.ScopeCapturing;
        public bool ScopeNotCapturing => !ScopeCapturing;
        /// <summary>
        /// Used only by CreateSpecialScopeVariablesFile. Nothing in this class assigns it.
        /// </summary>
        public ISimpleDriveInfo SelectedDrive { get; set; }

        public DriveScopeVM SelectedDriveScopeVM
        {
            get { return selectedDriveScopeVM; }
            set
            {
                // When not all channels are shown, changing the selection hides every other
                // scope's channels and shows all of the new selection's channels.
                selectedDriveScopeVM = value; 
                if (! showAllChannels) ShowHideChannels(false);
                
                OnPropertyChanged("SelectedDriveScopeVM");
            }
        }

        public bool ShowAllChannels
        {
            get => showAllChannels;
            set
            {
                showAllChannels = value;
                // True shows every scope's channels. False hides all but the selected scope's. The
                // selected scope's channels are made visible in both cases.
                ShowHideChannels(showAllChannels);
                OnPropertyChanged("ShowAllChannels");
            }
        }

        /// <summary>
        /// The selected scope is skipped by the per-scope ShowAllChannels call. Its channels are
        /// forced visible one by one, so even ShowHideChannels(false) never hides them.
        /// </summary>
        private void ShowHideChannels(bool show)
        {
            foreach (DriveScopeVM dScopeVM in DriveScopeViewModels)
            {
                if (dScopeVM != SelectedDriveScopeVM)
                {
                    dScopeVM.ShowAllChannels(show);
                }
                else  // we must always show selected scope channels
                {
                    foreach (ChannelDataVM cVM in dScopeVM.ChannelDataVMCollection)
                    {
                        cVM.IsVisible = true;
                    }
                }
            }
        }

        public bool ShowCrossHairs
        {
            get { return showCrossHairs; }
            set
            {
                showCrossHairs = value;
                OnPropertyChanged("ShowCrossHairs");
            }
        }

        public bool ShowTimeWindow
        {
            get => showTimeWindow;
            set
            {
                showTimeWindow = value;
                // Turning the window off zooms to the full extents of all channels. ZoomExtentsAll
                // sees ShowTimeWindow already false, so it does not loop back into this setter.
                // Turning it on re-anchors the window at the newest point.
                if (!showTimeWindow)
                {
                    ZoomExtentsAll("All");
                }
                else
                {
                    SetTimeBaseExtent(ShowTimeWindow);
                }
                OnPropertyChanged("ShowTimeWindow");
            }
        }

        public bool ShowStartStopButtons => multiDriveScope.Scopes.Count > 0;

        /// <summary>
        /// The window is only re-applied while it is shown. SetTimeBaseExtent(false) writes this
        /// property with ShowTimeWindow off, so that write changes no range.
        /// </summary>
        public double TimeWindowSecs
        {
            get => timeWindowSecs;
            set
            {
                timeWindowSecs = value;
                if (ShowTimeWindow)
                {
                    SetTimeBaseExtent(ShowTimeWindow);
                }
                OnPropertyChanged("TimeWindowSecs");
            }
        }

        public IViewportManager ViewportManager => _viewportManager;

        /// <summary>
        /// Shown with the format set in the constructor. Example: 1 minute 2.5 seconds prints as
        /// 00h:01m:02s.500000ms. The hh field holds only the hours part, so whole days are not
        /// shown.
        /// </summary>
        public TimeSpanAxis XAxis => xAxis;
        public bool XAxisDragEnabled { get => xAxisDragEnabled; set { xAxisDragEnabled = value; OnPropertyChanged("XAxisDragEnabled"); } }

        public ThreadSafeAxisCollection YAxes { get { return yAxes; } set { yAxes = value; OnPropertyChanged("YAxes"); } }
        public bool YAxisDragEnabled { get => yAxisDragEnabled; set { yAxisDragEnabled = value; OnPropertyChanged("YAxisDragEnabled"); } }

        #endregion

        #region Constructor
        public DriveScopeCollectionVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider, IWpfPrintAndExportService printService)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            this.printService = printService;
            // The multi-drive scope comes from the archive service factory. Both capture events
            // are hooked here and unhooked in Dispose.
            multiDriveScope = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateMultiDriveScope();
            multiDriveScope.DataCaptured += MultiDriveScope_DataCaptured;
            multiDriveScope.ScopeCaptureStopped += MultiDriveScope_ScopeCaptureStopped;

            // Quoted parts of the custom TimeSpan format are literal text, and the six f digits
            // give microsecond resolution.
            XAxis.TextFormatting = "hh'h:'mm'm:'ss's.'ffffff'ms'";
            XAxis.CursorTextFormatting = "hh'h:'mm'm:'ss's.'ffffff'ms'";
            XAxis.VisibleRangeChanged += XAxis_VisibleRangeChanged;
        }

        /// <summary>
        /// While the time window is shown, a pan or zoom on the X axis becomes the new window
        /// width. Example: a visible range of 10 s to 25 s sets TimeWindowSecs to 15, whose setter
        /// then re-anchors a 15 s window at the newest point.
        /// </summary>
        private void XAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (ShowTimeWindow)
            {
                TimeWindowSecs = ((TimeSpan)e.NewVisibleRange.Diff).TotalSeconds;
            }
        }

        /// <summary>
        /// Runs only when exactly one scope exists and it is not in snapshot trigger mode. The UI
        /// refresh is marshalled synchronously onto the dispatcher because the event may come from
        /// a non-UI thread.
        /// </summary>
        private void MultiDriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            if (multiDriveScope.Scopes.Count == 1)
            {
                KeyValuePair<string, IDriveScope1> firstScope = multiDriveScope.Scopes.FirstOrDefault();
                if (firstScope.Value.TriggerMode != TriggerModeEnum.SnapShot)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnPropertyChanged("ScopeCapturing");
                        OnPropertyChanged("ScopeNotCapturing");
                        OnPropertyChanged("PTPEnabled");
                        // Zooming to extents also switches the time window off, so after a stop
                        // the whole capture is shown.
                        ZoomExtents("All");
                        InvalidateCommands();
                    });
                }
            }
        }

        /// <summary>
        /// A scope's channel set changed, so the bound YAxes collection is re-notified and the
        /// chart re-reads its axes.
        /// </summary>
        private void DriveScopeVM_ScopeChannelsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("YAxes");
        }

        /// <summary>
        /// The sender must be the scope that captured. Processing is queued with InvokeAsync so the
        /// capture thread does not wait for the chart.
        /// </summary>
        private void MultiDriveScope_DataCaptured(object sender, EventArgs e)
        {
            if (sender is IDriveScope1 driveScope)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The first flat-list channel of this scope is found by matching the Y-axis id
                    // prefix against the scope id. Each data group then maps to the next index, so
                    // group order must match channel order.
                    int channelIndex = ChannelDataVMCollection.IndexOf(ChannelDataVMCollection.Where(c=> c.YAxisId.StartsWith( driveScope.ScopeId.ToString())).FirstOrDefault());
                    foreach (var group in driveScope.ChartDataCollection)
                    {
                        bool firstData = true;
                        bool addNull = false;

                        foreach (var chData in group)
                        {
                            // Re-read on every point because AddSeriesData advances the channel's
                            // last timestamp. Points at or before it are dropped as duplicates or
                            // out of order.
                            TimeSpan lastTime = ChannelDataVMCollection[channelIndex].LastTimeStampChart;

                            // The gap check runs only for the first point of each group, only
                            // after the first batch of a capture, and only when the channel
                            // already has a charted point.
                            if (firstData && !startOfCapture && lastTime != TimeSpan.MinValue)
                            {
                                if (chData.TimeStamp.TotalMilliseconds > lastTime.TotalMilliseconds)     //  if there is gap fill it
                                {
                                    if (chData.TimeStamp.TotalMilliseconds - lastTime.TotalMilliseconds > gapToleranceForAddingNull)
                                    {
                                        addNull = true;
                                    }
                                }
                            }

                            if (chData.TimeStamp.TotalMilliseconds > lastTime.TotalMilliseconds)
                            {
                                ChannelDataVMCollection[channelIndex].AddSeriesData(chData, addNull, firstData);
                            }

                            // addNull and firstData are cleared after the first point, so a break
                            // can be inserted at most once per group per batch.
                            addNull = false;
                            firstData = false;
                        }
                        channelIndex++;
                    }
                    // Runs once per batch after all channels are updated. Clearing startOfCapture
                    // afterwards enables gap checks for the following batches.
                    SetTimeBaseExtent(ShowTimeWindow);
                    startOfCapture = false;
                }
                );
            }
        }

        /// <summary>
        /// The first channel of the selected scope defines the time extent, so nothing changes when
        /// no scope is selected or it has no channels.
        /// </summary>
        private void SetTimeBaseExtent(bool useTimeWindows)
        {
            if (SelectedDriveScopeVM != null && SelectedDriveScopeVM.ChannelDataVMCollection.Count > 0)
            {
                IXyDataSeries<TimeSpan, double> ds = SelectedDriveScopeVM.ChannelDataVMCollection[0].DataSeries as IXyDataSeries<TimeSpan, double>;
                if (useTimeWindows)
                {
                    if (ds.HasValues)
                    {
                        TimeSpan maxDate = ds.XValues.Last();
                        // The window ends at the newest X value. Example: last point at 100 s with
                        // a 30 s window gives a visible range from 70 s to 100 s.
                        TimeSpan minDate = new TimeSpan(maxDate.Ticks - TimeSpan.FromSeconds(TimeWindowSecs).Ticks);
                        XAxis.VisibleRange = new TimeSpanRange(minDate, maxDate);
                    }
                }
                else // show entire capture
                {
                    if (ds.HasValues)
                    {
                        TimeSpan maxDate = ds.XValues.Last();
                        TimeSpan minDate = ds.XValues.First();
                        // The window width becomes the capture length in whole seconds, truncated
                        // by the integer division. Example: first point at 2.0 s and last at 47.7
                        // s gives 45.
                        TimeWindowSecs = (uint)((maxDate - minDate).Ticks / TimeSpan.TicksPerSecond);
                        XAxis.VisibleRange = new TimeSpanRange(minDate, maxDate);
                    }
                }
            }
        }

        #endregion

        #region Public Methods
        #region Start Stop Pause
        public ICommand StartCaptureCommand
        {
            get
            {
                if (startCaptureCommand == null)
                    startCaptureCommand = new RelayCommand(
                        () => { StartScope(); },
                        () => { return CanStartScope; }
                    );
                return startCaptureCommand;
            }
        }

        /// <summary>
        /// A resume keeps the collected data and only marks a break. A fresh start clears all
        /// series and the flat list before capture begins, so no old points mix with new ones.
        /// </summary>
        public void StartScope()
        {
            if (IsPaused)
            {
                InsertNullAfterPause();
            }
            else
            {
                startOfCapture = true;
                ClearChannelData();
            }
            multiDriveScope.StartCapture();
            IsPaused = false;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
            OnPropertyChanged("PTPEnabled");
            InvalidateCommands();
        }

        /// <summary>
        /// Each series is emptied and its channel reset. The flat list is then dropped so the
        /// getter rebuilds it from the current scopes.
        /// </summary>
        private void ClearChannelData()
        {
            foreach (var cd in channelDataVMCollection)
            {
                cd.DataSeries.Clear();
                cd.Reset();
            }
            channelDataVMCollection.Clear();
            OnPropertyChanged("ChannelDataVMCollection");
        }

        private bool CanStartScope => !ScopeCapturing;


        public ICommand PauseCaptureCommand
        {
            get
            {
                if (pauseCaptureCommand == null)
                    pauseCaptureCommand = new RelayCommand(
                        () => { PauseCapture(); },
                        () => { return CanPauseCapture; }
                    );
                return pauseCaptureCommand;
            }
        }
        /// <summary>
        /// Pausing stops the drives exactly as Stop does. The only difference is IsPaused, which
        /// makes the next start keep the data.
        /// </summary>
        public void PauseCapture()
        {
            multiDriveScope.StopCapture();
            IsPaused = true;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
        }

        /// <summary>
        /// Walks the scopes' data groups in the multi-drive scope's order, using one flat-list
        /// index per group. For each entry held in that group it adds a null point to the matching
        /// channel, so the line breaks between the pause and the resume.
        /// </summary>
        private void InsertNullAfterPause()
        {
            if (multiDriveScope.Scopes.Count > 0)
            {
                int chNo = 0;
                foreach (var scope in multiDriveScope.Scopes.Values)
                {
                    foreach (var chData in scope.ChartDataCollection)
                    {
                        foreach (var cData in chData)
                        {
                            ChannelDataVMCollection[chNo].AddNullData();
                        }
                        chNo++;
                    }
                }
            }
        }

        private bool CanPauseCapture => ScopeCapturing;

        public ICommand StopCaptureCommand
        {
            get
            {
                if (stopCaptureCommand == null)
                    stopCaptureCommand = new RelayCommand(
                        () => { StopCapture(); },
                        () => { return CanStopCapture; }
                    );
                return stopCaptureCommand;
            }
        }
        /// <summary>
        /// Clearing IsPaused means the next StartScope clears all channel data rather than
        /// resuming.
        /// </summary>
        public void StopCapture()
        {
            multiDriveScope.StopCapture();
            IsPaused = false;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
        }
        private bool CanStopCapture => ScopeCapturing;

        #endregion

        #region Zoom Commands

        public ICommand ZoomExtentsCommand
        {
            get
            {
                if (zoomExtendsCommand == null)
                    zoomExtendsCommand = new RelayCommand<string>(
                        (string direction) => { ZoomExtents(direction); }
                    );
                return zoomExtendsCommand;
            }
        }
        /// <summary>
        /// Setting ShowTimeWindow to false first runs ZoomExtentsAll("All") over every channel.
        /// This method then sets the X range to the whole capture and applies the Y ranges of the
        /// selected scope only.
        /// </summary>
        public void ZoomExtents(string direction)
        {
            ShowTimeWindow = false;

            SetTimeBaseExtent(false);  // update and zoom

            if (direction == "All")
            {
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));

                foreach (var chData in SelectedDriveScopeVM.ChannelDataVMCollection)
                {
                    // Auto-zoom channels fit to their data range. The other channels are set back
                    // to their own Min and Max limits.
                    IRange range = chData.YAxis.DataRange;
                    if (chData.AutoZoom)
                    {
                        chData.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        chData.YAxis.VisibleRange.Max = chData.Max;
                        chData.YAxis.VisibleRange.Min = chData.Min;
                    }
                }
            }
        }

        public ICommand ZoomExtentsAllCommand
        {
            get
            {
                if (zoomExtendsAllCommand == null)
                    zoomExtendsAllCommand = new RelayCommand<string>(
                        (string direction) => { ZoomExtentsAll(direction); }
                    );
                return zoomExtendsAllCommand;
            }
        }
        /// <summary>
        /// "All" fits both axes, "X" fits only the time axis and "Y" fits only the value axes. Any
        /// other value changes nothing except switching the time window off.
        /// </summary>
        public void ZoomExtentsAll(string direction)
        {
            if (ShowTimeWindow)
            {
                ShowTimeWindow = false;
            }

            if (direction == "All")
            {
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));

                foreach (var chData in ChannelDataVMCollection)
                {
                    IRange range = chData.YAxis.GetMaximumRange();
                    if (chData.AutoZoom)
                    {
                        chData.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        // A channel without auto-zoom and with no visible range yet gets the full
                        // data range, because there is no range object to write its limits into.
                        if (chData.YAxis.VisibleRange == null)
                        {
                            chData.YAxis.VisibleRange = range;
                        }
                        else
                        {
                            chData.YAxis.VisibleRange.Max = chData.Max;
                            chData.YAxis.VisibleRange.Min = chData.Min;
                        }
                    }
                }
            }
            else if (direction == "X")
            {
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));
            }
            else if (direction == "Y")
            {
                foreach (var chData in ChannelDataVMCollection)
                {
                    IRange range = chData.YAxis.GetMaximumRange();
                    if (chData.AutoZoom)
                    {
                        chData.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        // Without auto-zoom the Y range is only ever widened to take in the data,
                        // never narrowed. Example: visible 0..10 with data spanning -2..8 becomes
                        // -2..10.
                        if ((double)range.Max > (double)chData.YAxis.VisibleRange.Max)
                        {
                            chData.YAxis.VisibleRange.Max = range.Max;
                        }
                        if ((double)range.Min < (double)chData.YAxis.VisibleRange.Min)
                        {
                            chData.YAxis.VisibleRange.Min = range.Min;
                        }
                    }
                }
            }
        }

        #endregion

        #region Add/Remove Scope

        public ICommand ShowAddScopeCommand
        {
            get
            {
                if (showAddScopeCommand == null)
                    showAddScopeCommand = new RelayCommand(
                        () => { ShowAddScope(); },
                        () => { return CanShowAddScope; }
                    );
                return showAddScopeCommand;
            }
        }

        /// <summary>
        /// Shows the drive scan dialog modally and adds a scope for each drive it reports.
        /// Exceptions from the dialog are swallowed, and the scan view model is always unhooked and
        /// disposed afterwards.
        /// </summary>
        public void ShowAddScope()
        {
            driveScanVM = new DriveScanVM(projectArchiveSvcFactoryProvider);
            driveScanVM.OnAddDriveScope += DriveScanVM_OnAddDriveScope;

            try
            {
                DriveScanCW driveScanWindow = new DriveScanCW();
                driveScanWindow.DataContext = driveScanVM;
                driveScanWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                driveScanWindow.Owner = Application.Current.MainWindow;
                // The dialog is skipped while the global socket error flag is set. In that case no
                // scope is added, and with no scopes the close request below follows.
                if (!Global.UDP_DCT_SocketError) driveScanWindow.ShowDialog();
            }
            catch
            {
            }
            driveScanVM.OnAddDriveScope -= DriveScanVM_OnAddDriveScope;
            driveScanVM.Dispose();
            driveScanVM = null;

            // When the dialog adds nothing and no scopes exist, the view is asked to close.
            SendCloseRequestIfNoScopes();
        }

        /// <summary>
        /// Only a drive that is actually selected in the scan view model is added.
        /// </summary>
        private void DriveScanVM_OnAddDriveScope(object sender, EventArgs e)
        {
            if (sender is DriveScanVM driveScanVM && driveScanVM.SelectedDrive != null)
            {
                AddScope(driveScanVM.SelectedDrive);
            }
        }

        private bool CanShowAddScope => !ScopeCapturing;

        public ICommand CloseAllCommand
        {
            get
            {
                if (closeAllCommand == null)
                    closeAllCommand = new RelayCommand(() => { CloseAll(); }, () => { return CanCloseAll; });
                return closeAllCommand;
            }
        }

        /// <summary>
        /// Each scope is detached in the same order RemoveScope uses. Once all are removed from the
        /// multi-drive scope, the close request fires.
        /// </summary>
        public void CloseAll()
        {
            foreach (var driveScopeVM in DriveScopeViewModels)
            {
                driveScopeVM.ScopeChannelsChanged -= DriveScopeVM_ScopeChannelsChanged;
                YAxes.RemoveCollection(driveScopeVM.YAxes);
                multiDriveScope.RemoveScope(driveScopeVM.DriveScope);
                driveScopeVM.Dispose();
                ClearChannelData();
            }
            DriveScopeViewModels.Clear();
            SendCloseRequestIfNoScopes();
        }

        private bool CanCloseAll => !ScopeCapturing;

        public ICommand RemoveScopeCommand
        {
            get
            {
                if (removeScopeCommand == null)
                    removeScopeCommand = new RelayCommand<DriveScopeVM>(
                        (driveScopeVM) => { RemoveScope(driveScopeVM); }
                    );
                return removeScopeCommand;
            }
        }

        public void RemoveScope(DriveScopeVM driveScopeVM)
        {
            // Order matters: unhook and remove the axes before the drive is removed and disposed.
            // The flat channel list is cleared last so that it rebuilds without this scope's
            // channels; the other scopes' data is kept.
            driveScopeVM.ScopeChannelsChanged -= DriveScopeVM_ScopeChannelsChanged;
            YAxes.RemoveCollection(driveScopeVM.YAxes);
            multiDriveScope.RemoveScope(driveScopeVM.DriveScope);
            // The selection moves before the removal, which would otherwise leave the list box
            // bound to it with no selection.
            if (SelectedDriveScopeVM == driveScopeVM) SelectedDriveScopeVM = DriveScopeViewModels.FirstOrDefault(vm => vm != driveScopeVM);
            DriveScopeViewModels.Remove(driveScopeVM);
            driveScopeVM.Dispose();
            channelDataVMCollection.Clear();
            OnPropertyChanged("ChannelDataVMCollection");

            SendCloseRequestIfNoScopes();
            OnPropertyChanged("IsMultiScope");
        }

        /// <summary>
        /// Counts the multi-drive scope's own scopes, not the view models.
        /// </summary>
        private void SendCloseRequestIfNoScopes()
        {
            if (multiDriveScope.Scopes.Count == 0)
            {
                RequestClose?.Invoke(this, new RoutedEventArgs());
            }
        }
        #endregion

        /// <summary>
        /// The scope is wrapped only when the multi-drive scope returns an IDriveScope5. Otherwise
        /// nothing is added, but IsMultiScope is still re-notified.
        /// </summary>
        private void AddScope(ISimpleDriveInfo1 drive)
        {
            if (multiDriveScope.AddScope(drive) is IDriveScope5 driveScope)
            {
                DriveScopeVM driveScopeVM = new DriveScopeVM(driveScope);
                driveScopeVM.ScopeChannelsChanged += DriveScopeVM_ScopeChannelsChanged;
                DriveScopeViewModels.Add(driveScopeVM);
                // The flat list is cleared so that it rebuilds with the new scope's channels added
                // at the end, which keeps the per-scope index mapping right. The existing scopes'
                // data is kept.
                channelDataVMCollection.Clear();
                OnPropertyChanged("ChannelDataVMCollection");
                // Axes are merged before the new scope is selected, so the chart already has its
                // axes when selection changes channel visibility.
                YAxes.AddCollection(driveScopeVM.YAxes);
                SelectedDriveScopeVM = driveScopeVM;
                // The added drive also becomes the global current drive info. The value is null
                // when the drive does not implement ISimpleDriveInfo5.
                Global.TheDriveInfo = drive as ISimpleDriveInfo5;

                OnScopeAdded?.Invoke(this, new RoutedEventArgs());
            }
            OnPropertyChanged("IsMultiScope");
        }

        #region Exports
        public ICommand PrintChartCommand
        {
            get
            {
                if (printChartCommand == null)
                    printChartCommand = new RelayCommand<object>(
                        (chart) => { PrintChart(chart); }
                    );
                return printChartCommand;
            }
        }
        public void PrintChart(object visual)
        {
            printService.Print(visual);
        }

        public ICommand ExportChartToBitmapCommand
        {
            get
            {
                if (exportChartToBitmapCommand == null)
                    exportChartToBitmapCommand = new RelayCommand<object>(
                        (chart) => { ExportChartToBitmap(chart); }
                    );
                return exportChartToBitmapCommand;
            }
        }
        /// <summary>
        /// The false flag exports to a bitmap file. ExportChartToClipboard passes true for the same
        /// call.
        /// </summary>
        public void ExportChartToBitmap(object visual)
        {
            printService.ExportElementToBitmap(visual, false);
        }

        public ICommand ExportChartToExcelCommand
        {
            get
            {
                if (exportChartToExcelCommand == null)
                    exportChartToExcelCommand = new RelayCommand(
                        () => { ExportChartToExcel(); },
                        () => { return CanExportChartToExcel; }
                    );
                return exportChartToExcelCommand;
            }
        }
        /// <summary>
        /// Builds one column per channel, keyed "Drive:Channel (Units)", with the units part left
        /// out when empty. A duplicate key gets the channel number appended. Example: a second
        /// "D1:Speed (rpm)" with ChannelNo 3 becomes "D1:Speed (rpm)3".
        /// </summary>
        public void ExportChartToExcel()
        {
            // The current culture is swapped for a copy that uses "." as the decimal point during
            // export, then restored, also when the export throws.
            CultureInfo cultureInfoCurrent = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            CultureInfo cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = cultureInfo;

            try
            {
                Dictionary<string, List<IChartDataObject>> data = new Dictionary<string, List<IChartDataObject>>();
                foreach (DriveScopeVM driveScopeVM in DriveScopeViewModels)
                {
                    foreach (ChannelDataVM cdVM in driveScopeVM.ChannelDataVMCollection)
                    {
                        List<IChartDataObject> lstTmp = new List<IChartDataObject>();

                        // The rows are first created from the X values with empty values, and the
                        // Y values are then filled in by matching index.
                        foreach (TimeSpan xVal in ((IXyDataSeries<TimeSpan, double>)cdVM.DataSeries).XValues)
                        {
                            lstTmp.Add(new TmpCharData(xVal, null));
                        }
                        int ii = 0;
                        foreach (double yVal in ((IXyDataSeries<TimeSpan, double>)cdVM.DataSeries).YValues)
                        {
                            lstTmp[ii].Value = (float)yVal;
                            ii++;
                        }
                        string name = driveScopeVM.DriveName + ":" + cdVM.Name + (!string.IsNullOrEmpty(cdVM.Units) ? " (" + cdVM.Units + ")" : string.Empty);
                        if (data.ContainsKey(name))
                        {
                            name += cdVM.ChannelNo;
                        }
                        data.Add(name, lstTmp);
                    }
                }

                printService.ExportToExcel(data);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfoCurrent;
            }
        }

        /// <summary>
        /// Row passed to the Excel export. Seconds is computed once from the timestamp in the
        /// constructor, so a later change to TimeStamp does not update it.
        /// </summary>
        internal class TmpCharData : IChartDataObject
        {
            public TimeSpan TimeStamp { get; set; }
            public double Seconds { get; set; }
            public float? Value { get; set; }

            public TmpCharData(TimeSpan timeStamp, float? value)
            {
                TimeStamp = timeStamp;
                Seconds = TimeStamp.TotalSeconds;
                Value = value;
            }
        }

        private bool CanExportChartToExcel => true;

        public ICommand ExportChartToClipboardCommand
        {
            get
            {
                if (exportChartToClipboardCommand == null)
                    exportChartToClipboardCommand = new RelayCommand<object>(
                        (chart) => { ExportChartToClipboard(chart); }
                    );
                return exportChartToClipboardCommand;
            }
        }

        public void ExportChartToClipboard(object visual)
        {
            printService.ExportElementToBitmap(visual, true);
        }

        public ICommand CreateSpecialScopeVariablesFileCommand
        {
            get
            {
                if (createSpecialScopeVariablesFileCommand == null)
                    createSpecialScopeVariablesFileCommand = new RelayCommand(
                        () => { CreateSpecialScopeVariablesFile(); },
                        () => { return CanCreateSpecialScopeVariablesFile; }
                    );
                return createSpecialScopeVariablesFileCommand;
            }
        }
        /// <summary>
        /// The special file is created for SelectedDrive, which is published as the global drive
        /// info first.
        /// </summary>
        public void CreateSpecialScopeVariablesFile()
        {
            Global.TheDriveInfo = SelectedDrive as ISimpleDriveInfo5;
            (multiDriveScope as IMultiDriveScope3).CreateSpecialScopeVariablesFile();
        }
        private bool CanCreateSpecialScopeVariablesFile => true;
        #endregion

        #region Save & Read Scope Data
        public ICommand SaveScopeDataCommand
        {
            get
            {
                if (saveScopeDataCommand == null)
                    saveScopeDataCommand = new RelayCommand(
                        () => { SaveScopeData(); },
                        () => { return CanSaveScopeData; }
                    );
                return saveScopeDataCommand;
            }
        }

        /// <summary>
        /// Builds two lists with matching indexes, one for X series and one for Y series. They are
        /// grouped by scope in the multi-drive scope's order, with each scope's channels sorted by
        /// ChannelNo, so entry i of both lists is the same channel.
        /// </summary>
        public void SaveScopeData()
        {
            List<IList> xValues = new List<IList>();
            List<IList> yValues = new List<IList>();

            foreach (var scope in multiDriveScope.Scopes.Values)
            {
                foreach (var chData in ChannelDataVMCollection.Where(c => c.ScopeId == scope.ScopeId).OrderBy(c => c.ChannelNo))
                {
                    xValues.Add(chData.DataSeries.XValues);
                    yValues.Add(chData.DataSeries.YValues);
                }
            }
            (multiDriveScope as IMultiDriveScope2).SaveScopeDataToFile(xValues, yValues);
        }
        private bool CanSaveScopeData => true;
        #endregion


        /// <summary>
        /// Runs synchronously on the dispatcher so WPF re-queries every command's CanExecute, which
        /// depends on ScopeCapturing.
        /// </summary>
        private void InvalidateCommands()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate (object arg)
            {
                CommandManager.InvalidateRequerySuggested();
                return null;
            }), null);
        }
        #endregion

        #region IDispose
        /// <summary>
        /// Unhooks and disposes every scope view model, detaches from the multi-drive scope's data
        /// event and the X axis, and drops the multi-drive scope reference. Members that read
        /// multiDriveScope cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (var driveScopeVM in DriveScopeViewModels)
            {
                driveScopeVM.ScopeChannelsChanged -= DriveScopeVM_ScopeChannelsChanged;
                driveScopeVM.Dispose();
            }
            if (multiDriveScope != null)
            {
                multiDriveScope.DataCaptured -= MultiDriveScope_DataCaptured;
                multiDriveScope = null;
            }
            XAxis.VisibleRangeChanged -= XAxis_VisibleRangeChanged;
        }
        #endregion
    }
}

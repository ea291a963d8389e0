/*
 * Wraps a drive's scope interface as a view model for a charting UI, and supplies an axis
 * collection that confines its changes to one dispatcher thread. DriveScopeVM builds trigger and
 * channel-setup child view models from the scope and subscribes to three scope events. It exposes
 * commands to load file data into each channel's XY series, save those series back through the
 * scope, and refresh the web-server state. When a capture starts it marks channels as capturing
 * and re-queries commands; the first data batch afterwards sets the time base.
 * ThreadSafeAxisCollection routes each change to its owning dispatcher under a writer lock and can
 * mirror other observable axis collections by axis id.
 */
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms;
using Seldelio.DctEthernetComms.Interfaces;
using SciChart.Charting.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AC30Scope.ViewModels
{
    /// <summary>
    /// Also compares two instances by their drive's IP address, so it can be used as a comparer for
    /// sets or dictionaries of scope view models.
    /// </summary>
    class DriveScopeVM : ViewModelBase, IDisposable, IEqualityComparer<DriveScopeVM>
    {
        /// <summary>
        /// Re-raised from the drive scope's own event, with this view model as the sender.
        /// </summary>
        public event EventHandler ScopeChannelsChanged;

        RelayCommand readScopeDataCommand;
        RelayCommand saveScopeDataCommand;
        RelayCommand refreshDriveWebAccessCommand;
        bool isRubberBandZoom;
        /// <summary>
        /// Cleared when a capture starts and set after the first DataCaptured, so only the first
        /// batch of each capture sets TimeBaseStart and TimeBaseResolution.
        /// </summary>
        bool timeBaseInformationCaptured;

        /// <summary>
        /// Delegates to ChannelSetupVM, so both names refer to one collection instance.
        /// </summary>
        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection { get { return ChannelSetupVM.ChannelDataVMCollection; } }
        public ChannelSetupVM ChannelSetupVM { get; private set; }

        public string DriveName { get { return DriveScope.ParentDriveName; } }

        public IDriveScope5 DriveScope { get; private set; }
        
        /// <summary>
        /// Also raises a change for IsMouseWheelZoom so bindings to that property re-read it when
        /// this flag flips.
        /// </summary>
        public bool IsRubberBandZoom { get { return isRubberBandZoom; } set { isRubberBandZoom = value; OnPropertyChanged("IsRubberBandZoom"); OnPropertyChanged("IsMouseWheelZoom"); } }

        /// <summary>
        /// Falls back to 1 while no drive scope is set.
        /// </summary>
        public uint SampleNumber { get { return DriveScope == null ? 1 : DriveScope.SampleNumber; } }

        internal void ShowAllChannels(bool show)
        {
            foreach (var channel in ChannelDataVMCollection)
                channel.IsVisible = show;
        }

        public bool ScopeCapturing { get { return DriveScope == null ? false : DriveScope.ScopeCapturing; } }
        public bool ScopeNotCapturing { get { return !ScopeCapturing; } }

        /// <summary>
        /// Both time-base values live on the drive scope; the setters write through to it and then
        /// notify bindings.
        /// </summary>
        public TimeSpan TimeBaseResolution { get { return DriveScope.TimeBaseResolution; } set { DriveScope.TimeBaseResolution = value; OnPropertyChanged("TimeBaseResolution"); } }
        public TimeSpan TimeBaseStart { get { return DriveScope.TimeBaseStart; } set { DriveScope.TimeBaseStart = value; OnPropertyChanged("TimeBaseStart"); } }
        public TriggerVM TriggerVM { get; private set; }
        public bool WebServerEnabled { get { return DriveScope == null ? false : DriveScope.WebServerEnabled; } }
        public AxisCollection YAxes { get { return ChannelSetupVM.YAxes; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="driveScope"></param>
        public DriveScopeVM(IDriveScope5 driveScope)
        {
            // The child view models must be built here, because ChannelDataVMCollection and YAxes
            // read through ChannelSetupVM and would fail while it is null.
            DriveScope = driveScope;
            TriggerVM = new TriggerVM(driveScope);
            ChannelSetupVM = new ChannelSetupVM(driveScope);

                // Dispose detaches these three handlers, so it must be called to release the
                // scope's references to this view model.
                driveScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
                driveScope.ScopeCaptureStarted += DriveScope_ScopeCaptureStarted;

            driveScope.DataCaptured += DriveScope_DataCaptured;
        }

        /// <summary>
        /// The sender must be an IDriveScope1 whose first channel holds at least two samples.
        /// Example: samples at 0 ms and 2 ms give a start of 0 and a resolution of 2 ms.
        /// </summary>
        private void DriveScope_DataCaptured(object sender, EventArgs e)
        {
            if (!timeBaseInformationCaptured)
            {
                IDriveScope1 driveScope = sender as IDriveScope1;

                TimeBaseStart = driveScope.ChartDataCollection[0][0].TimeStamp;
                TimeBaseResolution = driveScope.ChartDataCollection[0][1].TimeStamp - TimeBaseStart;

                timeBaseInformationCaptured = true;
            }
        }

        private void DriveScope_ScopeCaptureStarted(object sender, EventArgs e)
        {
            // Reset so that the next DataCaptured recomputes the time base for this capture.
            timeBaseInformationCaptured = false;

            foreach (var item in ChannelDataVMCollection)
                item.ScopeCapturing = true;            

            // ReadScopeDataCommand's CanExecute depends on ScopeCapturing, so commands are
            // re-queried once capturing begins.
            InvalidateCommands();

        }

        private void DriveScope_ScopeChannelsChanged(object sender, EventArgs e)
        {
            ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }

        public ICommand ReadScopeDataCommand
        {
            get
            {
                // Created once on first read; CanExecute keeps it disabled while the scope is
                // capturing.
                if (readScopeDataCommand == null)
                    readScopeDataCommand = new RelayCommand(() => ReadScopeData(), ()=>CanReadScopeData);
                return readScopeDataCommand;
            }
        }

        public void ReadScopeData()
        {
            string fileName;
            // The scope reports the chosen file through the out parameter; a null or empty name
            // leaves the channels untouched.
            var valuesFromFile = DriveScope.ReadScopeDataFromFile(out fileName);

            if (!string.IsNullOrEmpty(fileName))
            {
                // Every channel is cleared and reset first, including channels the file has no
                // data for.
                foreach (var channel in ChannelDataVMCollection)
                {
                    channel.DataSeries.Clear();
                    channel.Reset();
                }

                // i pairs the n-th channel read from the file with the n-th view model. Example:
                // with 5 file channels and 4 view models the fifth is skipped; with 3 file
                // channels the fourth view model stays empty.
                int i = 0;
                foreach (var chnl in valuesFromFile)
                {
                    if (ChannelDataVMCollection.Count > i)
                    {
                        foreach (var itm in chnl)
                        {
                            // We have a channel for this, so add the data to it
                            ((XyDataSeries<TimeSpan, double>)ChannelDataVMCollection[i].DataSeries).Append(itm.TimeStamp, itm.Value.Value);
                        }
                    }
                    i++;
                }

                // Update the chart
                OnPropertyChanged("ChannelDataVMCollection");
                // Resets each Y axis range to fit the newly loaded data.
                ZoomExtents(true);
            }
        }

        private bool CanReadScopeData { get { return !ScopeCapturing;  } }

        public ICommand SaveScopeDataCommand
        {
            get
            {
                if (saveScopeDataCommand == null)
                    saveScopeDataCommand = new RelayCommand(() => SaveScopeData(), () => CanSaveScopeData);
                return saveScopeDataCommand;
            }
        }
        public void SaveScopeData()
        {
            // One X list and one Y list per channel, in collection order, so index k of both lists
            // describes the same channel.
            List<IList> xValueList = new List<IList>();
            List<IList> yValueList = new List<IList>();
            
            
            foreach (var channelData in ChannelDataVMCollection)
            {
                xValueList.Add(channelData.DataSeries.XValues);
                yValueList.Add(channelData.DataSeries.YValues);
            }

            DriveScope.SaveScopeDataToFile(xValueList, yValueList);
        }
        /// <summary>
        /// Saving is always enabled, even while capturing.
        /// </summary>
        private bool CanSaveScopeData { get { return true; } }

        public ICommand RefreshDriveWebAccessCommand
        {
            get
            {
                if (refreshDriveWebAccessCommand == null)
                    refreshDriveWebAccessCommand = new RelayCommand(() => RefreshDriveWebAccess(), () => CanRefreshDriveWebAccess);
                return refreshDriveWebAccessCommand;
            }
        }
        public void RefreshDriveWebAccess()
        {
            // Only raises the notification; bindings then re-read WebServerEnabled from the drive
            // scope.
            OnPropertyChanged("WebServerEnabled");
        }

        public bool CanRefreshDriveWebAccess { get { return true; } }


        /// <summary>
        /// Auto-zoom channels show their full data range; the others are set to the channel's own
        /// Min and Max.
        /// </summary>
        private void ZoomExtents(bool toggleChannelAutoZoom = true)
        {
            foreach (var item in ChannelDataVMCollection)
            {
                IRange yRange = item.YAxis.DataRange;
                if (item.AutoZoom)
                    item.YAxis.VisibleRange = yRange;
                else
                {
                    // Max and Min are written onto the axis's existing VisibleRange object instead
                    // of assigning a new range.
                    item.YAxis.VisibleRange.Max = item.Max;
                    item.YAxis.VisibleRange.Min = item.Min;
                }
            }
        }



        private void InvalidateCommands()
        {

            // Invoked synchronously on the application's dispatcher, so the requery runs on the UI
            // thread whichever thread raised the capture event.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback((arg) =>
            {

                CommandManager.InvalidateRequerySuggested();
                return null;
            }), null);
        }

        public void Dispose()
        {
            // Channels are disposed before the collection is emptied, and the scope handlers
            // attached in the constructor are removed afterwards.
            foreach (var item in ChannelDataVMCollection)
            {
                item.Dispose();
            }
            // In case we missed something
            ChannelDataVMCollection.Clear();

            DriveScope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;
            DriveScope.ScopeCaptureStarted -= DriveScope_ScopeCaptureStarted;
            DriveScope.DataCaptured -= DriveScope_DataCaptured;
        }

        /// <summary>
        /// Two view models are equal when their drives share an IP address, whatever their other
        /// state.
        /// </summary>
        public bool Equals(DriveScopeVM x, DriveScopeVM y)
        {
            return x.DriveScope.ParentDriveIpAddress.Equals(y.DriveScope.ParentDriveIpAddress);
        }

        public int GetHashCode(DriveScopeVM obj)
        {
            // Hashed by the drive's IP address, the same value Equals compares.
            return obj.DriveScope.ParentDriveIpAddress.GetHashCode();
        }
    }

    /// <summary>
    /// Every change to the list runs on the dispatcher captured at construction and under a writer
    /// lock; calls from other threads are marshalled there with a synchronous Invoke.
    /// </summary>
    public class ThreadSafeAxisCollection : AxisCollection
    {
        private Dispatcher _dispatcher;
        private ReaderWriterLock _lock;
        public ThreadSafeAxisCollection()
        {
            // The thread that constructs the collection becomes its owning thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _lock = new ReaderWriterLock();
        }

        /// <summary>
        /// Existing axes are added immediately; later adds and removes in the source collection are
        /// mirrored through the handler.
        /// </summary>
        public void AddCollection(ObservableCollection<IAxis> axisCollection)
        {
            axisCollection.CollectionChanged += AxisCollection_CollectionChanged;
            foreach (var axis in axisCollection)
            {
                Add(axis);
            }
        }

        /// <summary>
        /// Matches axes by Id, not by reference, so an equal-id axis added separately is removed as
        /// well.
        /// </summary>
        public void RemoveCollection(ObservableCollection<IAxis> axisCollection)
        {
            axisCollection.CollectionChanged -= AxisCollection_CollectionChanged;
            foreach (var axis in axisCollection)
            {
                var item = this.Where(ax => ax.Id == axis.Id).FirstOrDefault();
                if(item != null)
                    Remove(item);
            }
        }

        private void AxisCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first entry of NewItems or OldItems is mirrored; Replace, Move and Reset
            // actions are ignored.
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                var newItem = e.NewItems[0] as IAxis;
                // An axis whose Id is already present is not added twice.
                if (this.Where(s => s.Id == newItem.Id).FirstOrDefault() == null)
                    Add(newItem);
            }
            if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                var oldItem = e.OldItems[0] as IAxis;
                var item = this.Where(s => s.Id == oldItem.Id).FirstOrDefault();
                if (item != null)
                    Remove(item);
            }
        }

        private bool DispatcherCheckAccess()
        {
            // A thread named "TestRunnerThread" is treated as the owning thread, so the dispatcher
            // is not consulted.
            if (_dispatcher.Thread.Name == "TestRunnerThread")
                return true;
            return _dispatcher.CheckAccess();
        }

        protected override void ClearItems()
        {
            // On the owning thread the base clear runs under the writer lock.
            if (DispatcherCheckAccess())
            {
                // UpgradeToWriterLock with Timeout.Infinite waits with no timeout, and the cookie it returns
                // must be passed back to DowngradeFromWriterLock so the lock returns to the state
                // it had before the change.
                var lockCookie = _lock.UpgradeToWriterLock(Timeout.Infinite);
                base.ClearItems();
                _lock.DowngradeFromWriterLock(ref lockCookie);
        }
            else
        {
                object[] e = { null };
                // Off the owning thread, Clear is invoked on the dispatcher, which calls
                // ClearItems again and takes the locked branch.
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { Clear(); }), e);
        }
        }


        /// <summary>
        /// base.Add goes through the InsertItem override, which takes the writer lock again on the
        /// same thread while this one is held.
        /// </summary>
        public void Add(IAxis item)
        {
            if(DispatcherCheckAccess())
            {
                var lockCookie = _lock.UpgradeToWriterLock(Timeout.Infinite);
                base.Add(item);
                _lock.DowngradeFromWriterLock(ref lockCookie);
        }
            else
        {
                var e = new object[] { item };
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { AddImpl(e); }), e);
            }
        }

        /// <summary>
        /// Re-dispatches until it runs on the owning thread, then goes through Add.
        /// </summary>
        private void AddImpl(object[] e)
        {
            if (DispatcherCheckAccess())
            {
                Add((IAxis)e[0]);
            }
            else
            {
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { AddImpl(e); }));
            }
        }

        protected override void InsertItem(int index, IAxis item)
        {
            if (DispatcherCheckAccess())
            {
                // An index past Count is ignored rather than throwing. Example: with Count 3,
                // index 3 appends and index 4 does nothing.
                if (index > Count)
                    return;

                var lockCookie = _lock.UpgradeToWriterLock(Timeout.Infinite);
                base.InsertItem(index, item);
                _lock.DowngradeFromWriterLock(ref lockCookie);
            }
            else
            {
                var e = new object[] { index, item };
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { InsertItemImpl(e); }), e);
            }
        }

        /// <summary>
        /// Once on the owning thread, inserts through the base method directly.
        /// </summary>
        private void InsertItemImpl(object[] e)
        {
            if (DispatcherCheckAccess())
            {
                base.InsertItem((int)e[0], (IAxis)e[1]);
            }
            else
            {
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { InsertItemImpl(e); }));
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (DispatcherCheckAccess())
            {
                // Out-of-range or equal indexes make the move a no-op. Example: with Count 2,
                // moving 1 to 2 or 1 to 1 is skipped.
                if (oldIndex >= Count | newIndex >= Count | oldIndex == newIndex)
                    return;

                var lockCookie = _lock.UpgradeToWriterLock(Timeout.Infinite);
                base.MoveItem(oldIndex, newIndex);
                _lock.DowngradeFromWriterLock(ref lockCookie);
            }
            else
            {
                var e = new object[] { oldIndex, newIndex };
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { MoveItemImpl(e); }), e);
            }
        }

        /// <summary>
        /// Once on the owning thread, moves through the base method directly.
        /// </summary>
        private void MoveItemImpl(object[] e)
        {
            if (DispatcherCheckAccess())
            {
                base.MoveItem((int)e[0], (int)e[1]);
            }
            else
            {
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { MoveItemImpl(e); }));
            }
        }

        protected override void RemoveItem(int index)
        {
            if (DispatcherCheckAccess())
            {
                // An index at or past Count is ignored.
                if (index >= Count)
                    return;

                var lockCookie = _lock.UpgradeToWriterLock(Timeout.Infinite);
                base.RemoveItem(index);
                _lock.DowngradeFromWriterLock(ref lockCookie);
            }
            else
            {
                // RemoveItem runs again on the dispatcher thread and takes the checked, locked
                // branch there.
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { RemoveItem(index); }), index);
        }
        }


        /// <summary>
        /// Unlike insert and remove, no range check is made here before the base replacement.
        /// </summary>
        protected override void SetItem(int index, IAxis item)
        {
            if (DispatcherCheckAccess())
            {
                var lockCookie = _lock.UpgradeToWriterLock(Timeout.Infinite);
                base.SetItem(index, item);
                _lock.DowngradeFromWriterLock(ref lockCookie);
            }
            else
            {
                var e = new object[] { index, item };
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { SetItemImpl(e); }), e);
            }
        }

        /// <summary>
        /// Re-dispatches until it runs on the owning thread, then replaces through the base method.
        /// </summary>
        private void SetItemImpl(object[] e)
        {
            if (DispatcherCheckAccess())
            {
                base.SetItem((int)e[0], (IAxis)e[1]);
            }
            else
            {
                _dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback((c) => { SetItemImpl(e); }));
            }
        }
    }
}

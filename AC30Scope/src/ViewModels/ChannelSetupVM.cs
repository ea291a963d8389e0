/*
 * Presents the drive scope's channels as view models with chart data series and Y axes, and drives
 * the dialogs for editing channel assignments and saving or loading channel setups. The
 * constructor subscribes to the scope's channel-changed and capture-stopped events and builds one
 * ChannelDataVM per current channel. When the scope reports changed channels, UpdateChannels
 * reconciles the collection and axes against it. The parameter browser filters the drive's menu
 * XML, and a one-second timer delays the filter until typing pauses. Assigning a parameter tag
 * goes through SelectedChannel and NewParameterTag to DriveScope.SetChannel.
 */
using Microsoft.Win32;
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Common;
using Seldelio.DctEthernetComms.Interfaces;
using SciChart.Charting.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;

namespace AC30Scope.ViewModels
{
    internal class ChannelSetupVM : ViewModelBase
    {
        #region Properties and backing fields (sorted)

        // Command objects

        private RelayCommand editScopeChannelsCommand;
        private RelayCommand setScopeChannelParameterTagCommand;
        private RelayCommand clearSearchCommand;
        private RelayCommand readChannelSetupCommand;
        private RelayCommand saveChannelSetupCommand;

        /// <summary>
        /// Each entry is added together with its Y axis in InstantiateChannelDataSeries and removed
        /// together with it in UpdateChannels, so this collection and YAxes stay in step.
        /// </summary>
        private ObservableCollection<ChannelDataVM> channelDataVMCollection = new ObservableCollection<ChannelDataVM>();
        public uint ChannelCount
        {
            // Reads and writes go straight to the scope; the view model keeps no copy of the
            // count.
            get { return this.DriveScope.ChannelCount; }
            set
            {
                this.DriveScope.ChannelCount = value;
                this.OnPropertyChanged(nameof(ChannelCount));
                this.OnPropertyChanged(nameof(ChannelDataVMCollection));
                this.OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }
        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get { return channelDataVMCollection; }
        }

        public List<uint> ChannelNumbers
        {
            // A fixed list of 1 to 7, built anew on every read.
            get { return new List<uint>() { 1, 2, 3, 4, 5, 6, 7 }; }
        }
        public IDriveScope5 DriveScope { get; private set; }

        private XmlDocument driveMenuXmlDocument;
        public XmlNodeList DriveMenus
        {
            get
            {
                // The menu XML is fetched from the scope on first use and cached, so later
                // searches query the same document.
                if (driveMenuXmlDocument == null)
                {
                    driveMenuXmlDocument = this.DriveScope.DriveMenus;
                }

                if (!string.IsNullOrEmpty(ParameterSearchString))
                {
                    // The search text is lower-cased here, and the XPath translate lower-cases the
                    // name attribute, including Æ, Ø and Å, so the name match ignores case. The
                    // pno attribute is matched against the lower-cased text as it stands.
                    string searchLiteral = ToXPathLiteral(ParameterSearchString.ToLower());
                    return driveMenuXmlDocument.SelectNodes("//parameter[contains(translate(@name,'ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ','abcdefghijklmnopqrstuvwxyzæøå')," + searchLiteral + ") or contains(@pno," + searchLiteral + ")]");
                }
                else
                {
                    // With no search text, the children of the document's last node are returned
                    // unfiltered.
                    return driveMenuXmlDocument.LastChild.ChildNodes;
                }
            }
        }

        /// <summary>
        /// Builds an XPath string literal from any text, since XPath 1.0 has no escape character.
        /// "abc" becomes 'abc', and it's becomes "it's". When both quote kinds are present, for
        /// example a'b"c, the single quotes are split out into concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        private string newParameterTag;
        public string NewParameterTag
        {
            get { return newParameterTag; }
            set
            {
                this.newParameterTag = value;
                this.OnPropertyChanged(nameof(NewParameterTag));
            }
        }

        private string parameterSearchString = "";
        private DispatcherTimer parameterSearchDelay;
        public string ParameterSearchString
        {
            get { return parameterSearchString; }
            set
            {
                this.parameterSearchString = value;
                // Restarting the timer on every keystroke means DriveMenus is re-queried only once
                // the text has stayed unchanged for the one-second interval.
                this.parameterSearchDelay.Stop();
                this.parameterSearchDelay.Start();

                this.OnPropertyChanged(nameof(ParameterSearchString));
            }
        }

        private void ParameterSearchDelay_Tick(object sender, EventArgs e)
        {
            // Stopping the timer makes each pause produce a single refresh.
            this.parameterSearchDelay.Stop();
            this.OnPropertyChanged(nameof(DriveMenus));
        }

        public bool ScopeCapturing
        {
            get
            {
                return this.DriveScope == null ? false : this.DriveScope.ScopeCapturing;
            }
        }
        private ChannelDataVM selectedChannel;
        public ChannelDataVM SelectedChannel
        {
            get { return selectedChannel; }
            set
            {
                this.selectedChannel = value;
                // Choosing a channel loads its current tag into the edit box. With no channel
                // selected, the box shows "0".
                this.NewParameterTag = this.selectedChannel == null ? "0" :  this.selectedChannel.ParameterTag.ToString();

                this.OnPropertyChanged(nameof(SelectedChannel));
                this.OnPropertyChanged(nameof(ShowDriveParameterSearch));
            }
        }

        private string selectedParameterTag;
        public string SelectedParameterTag
        {
            get { return selectedParameterTag; }
            set
            {
                this.selectedParameterTag = value;
                // Picking a parameter from the menu list copies its tag into the edit box that
                // SetParameterTag reads.
                this.NewParameterTag = value;

                this.OnPropertyChanged(nameof(SelectedParameterTag));
            }
        }

        public bool ShowDriveParameterSearch
        {
            get
            {
                return this.SelectedChannel != null;
            }
        }
        private AxisCollection yAxes = new AxisCollection();
        public AxisCollection YAxes
        {
            get { return yAxes; }
            set
            {
                this.yAxes = value;
                this.OnPropertyChanged(nameof(YAxes));
            }
        }
        #endregion
        #region Constructors

        public ChannelSetupVM(IDriveScope5 driveScope)
        {
            this.DriveScope = driveScope;
            // These subscriptions keep the channel collection and the command states in step with
            // the scope for the life of this object.
            this.DriveScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
            this.DriveScope.ScopeCaptureStopped += DriveScope_ScopeCaptureStopped;

            parameterSearchDelay = new DispatcherTimer();
            // One second is the debounce interval for the parameter search.
            parameterSearchDelay.Interval = new TimeSpan(0, 0, 1);
            parameterSearchDelay.Tick += ParameterSearchDelay_Tick;

            InitializeChannels();

        }
        #endregion
        #region Methods (event handlers sorted first, then public/private)

        private void DriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            foreach (var channel in this.ChannelDataVMCollection)
            {
                // Clears each channel's capturing flag, then makes WPF re-query the commands,
                // whose CanExecute checks depend on ScopeCapturing.
                channel.ScopeCapturing = false;
            }
            this.InvalidateCommands();
        }
        private void DriveScope_ScopeChannelsChanged(object sender, EventArgs e)
        {
            UpdateChannels();
        }
        private void UpdateChannels()
        {
            // Stop processing channels changed while we adjust channel view
            this.DriveScope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;

            // remove view models of channels that are no longer in the scope
            for (int i = this.ChannelDataVMCollection.Count - 1; i >= 0; i--)
            {
                var vmChannel = this.ChannelDataVMCollection[i];
                if (vmChannel != null && this.DriveScope.CurrentScopeChannels.Where(ch => ch.ChannelNo.ToString() == vmChannel.ChannelNo).FirstOrDefault() == null)
                {
                    //channel was removed, remove the vm and axis
                    this.YAxes.Remove(vmChannel.YAxis);
                    // The axis is taken off the chart before the view model is disposed and
                    // dropped.
                    vmChannel.Dispose();
                    this.ChannelDataVMCollection.Remove(vmChannel);
                }
            }

            //find new channels and update the series name
            foreach (IScopeChannel3 channel in this.DriveScope.CurrentScopeChannels)
            {
                // Existing view models are kept, so their data series survive and only the name is
                // refreshed.
                var vmChannel = this.ChannelDataVMCollection.Where(ch => ch.ChannelNo == channel.ChannelNo.ToString()).FirstOrDefault();
                if (vmChannel == null)
                {
                    //unknown channel, add the vmchannel
                    vmChannel = new ChannelDataVM(this.DriveScope.ScopeId, channel);
                    this.InstantiateChannelDataSeries(channel, vmChannel);
                }
                else
                {
                    // Uses the same name format as InstantiateChannelDataSeries. The parenthesised
                    // units are added only when units are present.
                    vmChannel.DataSeries.SeriesName = channel.ParentDriveName + ":" + channel.Name + (String.IsNullOrEmpty(channel.Units) ? string.Empty : " (" + channel.Units + ")");
                }
            }
            // Resume processing channel changed notifications
            this.DriveScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
        }

        internal void InitializeChannels()
        {
            // First created from what is set in scope, after up and running will follow user trigger setup
            uint count = 0;
            // Index is assigned in enumeration order, 0, 1, 2 and so on, matching the order in
            // which the view models are added.
            foreach (IScopeChannel3 channel in this.DriveScope.CurrentScopeChannels)
            {
                channel.Index = count;
                ChannelDataVM channelDataVM = new ChannelDataVM(this.DriveScope.ScopeId, channel);
                InstantiateChannelDataSeries(channel, channelDataVM);
                count++;
            }
        }

        /// <summary>
        /// Gives a channel view model an empty time/value series and a name of the form drive:name
        /// (units), then registers it in ChannelDataVMCollection and its axis in YAxes. Both
        /// InitializeChannels and UpdateChannels add channels only through this method.
        /// </summary>
        internal void InstantiateChannelDataSeries(IScopeChannel3 scopeChannel, ChannelDataVM channelDataVM)
        {
            channelDataVM.DataSeries = new XyDataSeries<TimeSpan, double>();
            channelDataVM.DataSeries.SeriesName = scopeChannel.ParentDriveName + ":" + scopeChannel.Name + (String.IsNullOrEmpty(scopeChannel.Units) ? string.Empty : " (" + scopeChannel.Units + ")");
            // The FIFO size is chosen from the process's bitness, so a 32-bit process on a 64-bit
            // OS gets 900000 points per channel.
            if (Environment.Is64BitProcess)
            {
                //64 bit
                channelDataVM.DataSeries.FifoCapacity = 1800000;
            }
            else
            {
                //32 bit
                channelDataVM.DataSeries.FifoCapacity = 900000;
            }

            // Auto resampling lets the chart reduce the large FIFO to the points it can draw.
            channelDataVM.ResamplingMode = SciChart.Data.Numerics.ResamplingMode.Auto;

            ChannelDataVMCollection.Add(channelDataVM);
            this.YAxes.Add(channelDataVM.YAxis);
        }

        #endregion
        #region ICommands (sorted)
        public ICommand EditScopeChannelsCommand
        {
            get
            {
                if (editScopeChannelsCommand == null)
                {
                    // The command is created on first access and reused afterwards. Its CanExecute
                    // is always true, so the capture check is made inside EditScopeChannels.
                    editScopeChannelsCommand = new RelayCommand(() => this.EditScopeChannels(), () => this.CanEditScopeChannels);
                }
                return editScopeChannelsCommand;
            }
        }
        public void EditScopeChannels()
        {
            // While a capture runs, the call does nothing.
            if (!this.DriveScope.ScopeCapturing)
            {
                Views.EditChannelsCW content = new Views.EditChannelsCW();
                // Selecting the first channel also fills NewParameterTag and shows the search
                // panel. With no channels nothing is selected, and the dialog still opens.
                this.SelectedChannel = ChannelDataVMCollection.FirstOrDefault();
                // The dialog binds to this view model, so edits made in it go through the same
                // properties and commands.
                content.DataContext = this;

                // set the dialog window as topmost, otherwise Main Window overlap this dialog window if user press tab key
                content.Topmost = true;
                content.Owner = Application.Current.MainWindow;
                // ShowDialog blocks until the dialog closes.
                content.ShowDialog();
            }
        }

        public bool CanEditScopeChannels
        {
            get
            {
                return true;
            }
        }


        public ICommand SetScopeChannelParameterTagCommand
        {
            get
            {
                if (this.setScopeChannelParameterTagCommand == null)
                {
                    this.setScopeChannelParameterTagCommand = new RelayCommand(() => this.SetParameterTag(), () => this.CanSetParameterTag);
                }
                return this.setScopeChannelParameterTagCommand;
            }
        }
        public void SetParameterTag()
        {
            // The call does nothing if the channel number or the typed tag fails to parse. A
            // non-numeric entry in the box is therefore ignored without any message.
            if (uint.TryParse(this.SelectedChannel.ChannelNo, out uint channelNo))
            {
                if (long.TryParse(this.NewParameterTag, out long tag))
                {
                    this.DriveScope.SetChannel(channelNo, tag, null);
                }
            }
        }
        public bool CanSetParameterTag
        {
            get
            {
                // Requiring a selected channel stops SetParameterTag from dereferencing a null
                // SelectedChannel.
                return this.SelectedChannel != null;
            }
        }

        public ICommand ClearSearchCommand
        {
            get
            {
                if (this.clearSearchCommand == null)
                {
                    this.clearSearchCommand = new RelayCommand(() => this.ClearSearch(), () => this.CanClearSearch);
                }
                return this.clearSearchCommand;
            }
        }
        public void ClearSearch()
        {
            // Null is accepted: the setter restarts the debounce timer, and DriveMenus treats null
            // like empty and returns the unfiltered list.
            ParameterSearchString = null;
        }
        public bool CanClearSearch
        {
            get
            {
                return true;
            }
        }

        public ICommand ReadChannelSetupCommand
        {
            get
            {
                if (readChannelSetupCommand == null)
                {
                    this.readChannelSetupCommand = new RelayCommand(() => this.ReadChannelSetup(), () => this.CanReadChannelSetup);
                }
                return readChannelSetupCommand;
            }
        }
        public void ReadChannelSetup()
        {
            // The dialog lets the user choose from setups held by the scope's save manager. The
            // file is read only when the dialog returns true.
            SavedChannelSetupVM vm = new SavedChannelSetupVM(this.DriveScope.SaveScopeDataManager);
            Views.SavedChannelSetupCW window = new Views.SavedChannelSetupCW { DataContext = vm, Owner = Global.TheMainWindow };
            bool? result = window.ShowDialog();
            if (result.HasValue && result.Value)
            {
                this.DriveScope.ReadChannelSetupFromFile();
            }
            // Raised whether or not a setup was loaded. Any resulting channel changes reach the
            // collection through the ScopeChannelsChanged handler.
            this.OnPropertyChanged(nameof(ChannelDataVMCollection));
        }
        bool CanReadChannelSetup
        {
            get { return !this.DriveScope.ScopeCapturing; }
        }

        public ICommand SaveChannelSetupCommand
        {
            get
            {
                if (saveChannelSetupCommand == null)
                {
                    this.saveChannelSetupCommand = new RelayCommand(() => this.SaveChannelSetup(), () => this.CanSaveChannelSetup);
                }
                return saveChannelSetupCommand;
            }
        }
        public void SaveChannelSetup()
        {
            // Proposes a name such as "4 Ch. " followed by the drive name when four channels are
            // configured. The user can change it before saving.
            string suggestedName = ChannelCount.ToString() + " Ch. " + this.DriveScope.ParentDriveName;
            Views.SavedChannelSetupNameCW dlg = new Views.SavedChannelSetupNameCW(suggestedName);
            dlg.Owner = Application.Current.MainWindow;
            bool? result = dlg.ShowDialog();

            if (result.HasValue && result.Value)
            {
                string fileName = dlg.ChannelSetupName;
                this.DriveScope.SaveChannelSetupToFile(fileName);
            }
        }
        bool CanSaveChannelSetup
        {
            get { return !this.DriveScope.ScopeCapturing; }
        }

        void InvalidateCommands()
        {
            // Invoke runs the re-query on the application's dispatcher thread and waits for it,
            // whichever thread raised the capture-stopped event. InvalidateRequerySuggested makes
            // WPF call CanExecute again, for example re-enabling read and save once capturing
            // ends.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate (object arg)
            {
                CommandManager.InvalidateRequerySuggested();
                return null;
            }, null);
        }
        #endregion
    }
}

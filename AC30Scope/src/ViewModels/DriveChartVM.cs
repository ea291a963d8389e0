/*
 * Backs the scope view by wrapping an IDriveChart, mirroring its capture state into bindable
 * properties and exposing start, stop, zoom-full and parameter-selection commands. The chart's
 * capture start and stop events raise change notifications for ScopeCapturing and
 * ScopeNotCapturing, and force WPF to re-query every command's can-execute, so the start and stop
 * buttons swap their enabled state. The chart's data-captured event recolours the channel view
 * models by index. The chart's handlers are detached and the chart disposed both when the scope is
 * re-initialised and when this view model is disposed.
 */
using AC30Scope.Models;
using AC30Scope.Views;
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AC30Scope.ViewModels
{
    class DriveChartVM : INotifyPropertyChanged, System.IDisposable
    {
        #region Fields
        RelayCommand startCaptureCommand;
        RelayCommand stopCaptureCommand;
        RelayCommand selectParameterCommand;
        RelayCommand zoomFullCommand;
        string errorMessage;
        IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        IDriveScope1 driveChart;
        ObservableCollection<ChannelDataVM> channelDataVMCollection = new ObservableCollection<ChannelDataVM>();
        /// <summary>
        /// ZoomFull writes (1,1) here, and the view reads it through the ZoomLevel binding.
        /// </summary>
        Size zoomLevel;
        #endregion

        #region Properties
        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get
            {
                return channelDataVMCollection;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Reads false when no chart exists, so CanStopCapture is false until a chart is attached.
        /// </summary>
        public bool ScopeCapturing
        {
            get
            {
                if (driveChart == null)
                {
                    return false;
                }
                else
                {
                    return driveChart.ScopeCapturing;
                }
            }
        }

        /// <summary>
        /// Has no notification of its own, so both capture event handlers raise it alongside
        /// ScopeCapturing.
        /// </summary>
        public bool ScopeNotCapturing
        {
            get
            {
                return !ScopeCapturing;
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; SelectParameter reads its IpAddress, so
        /// it must be set before that command runs.
        /// </summary>
        public ISimpleDriveInfo1 SelectedDrive
        {
            get;
            set;
        }

        public Size ZoomLevel
        {
            get
            {
                return zoomLevel;
            }
            set
            {
                zoomLevel = value;
                OnPropertyChanged("ZoomLevel");
            }
        }
        #endregion

        #region Constructor
        public DriveChartVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            InitializeScope();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handlers are removed before Dispose so that no chart event reaches this view model once
        /// the chart is gone, and the channel list is then emptied so old channels stop being
        /// bound.
        /// </summary>
        void InitializeScope()
        {
            if (driveChart != null)
            {
                driveChart.ScopeCaptureStarted -= DriveScope_ScopeCaptureStarted;
                driveChart.ScopeCaptureStopped -= DriveScope_ScopeCaptureStopped;
                driveChart.DataCaptured -= DriveScope_DataCaptured;

                driveChart.Dispose();

                ChannelDataVMCollection.Clear();
            }
            OnPropertyChanged("WebServerEnabled");
        }

        /// <summary>
        /// Colours are assigned by position: channel 0 is red, 1 blue, 2 green and 3 purple. The
        /// loop counts the chart's data series and indexes ChannelDataVMCollection with the same i,
        /// so the two collections must line up.
        /// </summary>
        private void DriveScope_DataCaptured(object sender, EventArgs e)
        {
            List<Color> colorList = new List<Color>()
            {
                Colors.Red,
                Colors.Blue,
                Colors.Green,
                Colors.Purple
            };

            for (int i = 0; i < driveChart.ChartDataCollection.Count; i++)
            {
               ChannelDataVMCollection[i].Color = colorList[i];
            }
        }

        /// <summary>
        /// InvalidateRequerySuggested makes WPF call each RelayCommand's can-execute again; without
        /// it the buttons would keep the enabled state they had before the event.
        /// </summary>
        private void DriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Mirrors the stop handler, so the bound state and the command availability flip the other
        /// way once capture begins.
        /// </summary>
        private void DriveScope_ScopeCaptureStarted(object sender, EventArgs e)
        {
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Commands
        #region Start Capture
        public ICommand StartCaptureCommand
        {
            get
            {
                if (startCaptureCommand == null)
                {
                    // Created once and cached; the lambda reads CanStartScope on every query, so
                    // WPF always sees the live value.
                    startCaptureCommand = new RelayCommand(() => StartScope(), () => CanStartScope);
                }
                return startCaptureCommand;
            }
        }

        public void StartScope()
        {
            driveChart.StartCapture();
        }

        /// <summary>
        /// Requires a chart and no capture in progress, which keeps the command from reaching
        /// StartScope while the chart is null.
        /// </summary>
        public bool CanStartScope
        {
            get
            {
                return !ScopeCapturing && (driveChart != null);
            }
        }
        #endregion

        #region Stop Capture
        public ICommand StopCaptureCommand
        {
            get
            {
                if (stopCaptureCommand == null)
                {
                    stopCaptureCommand = new RelayCommand(() => StopCapture(), () => CanStopCapture);
                }
                return stopCaptureCommand;
            }
        }

        public void StopCapture()
        {
            driveChart.StopCapture();
        }

        public bool CanStopCapture
        {
            get
            {
                return ScopeCapturing;
            }
        }
        #endregion

        #region Select Parameter
        public ICommand SelectParameterCommand
        {
            get
            {
                if (selectParameterCommand == null)
                {
                    selectParameterCommand = new RelayCommand(() => SelectParameter(), () => CanSelectParameter);
                }
                return selectParameterCommand;
            }
        }

        /// <summary>
        /// Fetches every parameter name for the selected drive's IP address and shows them in a
        /// modal browser owned by the main window. ShowDialog blocks until the dialog closes, and
        /// only then is SelectedParameter read and, if the user picked one, shown in a message box.
        /// </summary>
        public void SelectParameter()
        {
            IDriveParameterService driveParameterService = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateDriveParameterService();
            var parmNames = driveParameterService.GetAllParameterNames(SelectedDrive.IpAddress);
            ParameterBrowserVM viewModel = new ParameterBrowserVM(parmNames);
            ParameterBrowserCW dialogWindow = new ParameterBrowserCW()
            {
                DataContext = viewModel,
                Owner = Application.Current.MainWindow
            };
            dialogWindow.ShowDialog();

            if (viewModel.SelectedParameter != null)
            {
                MessageBox.Show(viewModel.SelectedParameter.ToString());
            }
        }

        bool CanSelectParameter
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Zoom Full
        public ICommand ZoomFullCommand
        {
            get
            {
                if (zoomFullCommand == null)
                {
                    zoomFullCommand = new RelayCommand(() => ZoomFull(), () => CanZoomFull);
                }
                return zoomFullCommand;
            }
        }

        public void ZoomFull()
        {
            // Setting the property rather than the field raises the ZoomLevel notification that
            // the view depends on.
            ZoomLevel = new Size(1, 1);
        }

        public bool CanZoomFull
        {
            get
            {
                return true;
            }
        }
        #endregion
        #endregion

        #region INotifyPropertyChange
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Uses the same unhook-then-dispose order as InitializeScope, but leaves the channel list
        /// in place.
        /// </summary>
        public void Dispose()
        {
            if (driveChart != null)
            {
                driveChart.ScopeCaptureStarted -= DriveScope_ScopeCaptureStarted;
                driveChart.ScopeCaptureStopped -= DriveScope_ScopeCaptureStopped;
                driveChart.DataCaptured -= DriveScope_DataCaptured;

                driveChart.Dispose();
            }

        }
        #endregion
    }
}

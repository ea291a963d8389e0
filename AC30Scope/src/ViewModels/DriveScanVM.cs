/*
 * Drives the drive-discovery screen. It creates a drive browser from the factory and starts a
 * search at construction, then exposes the found drives sorted by name, the subnet options and the
 * selection as bindable properties that pass straight through to the browser. One parameterised
 * command dispatches the find, wink, open-web-page and add-scope actions by name, and enables the
 * drive-specific ones only when a drive is selected. Adding a scope raises OnAddDriveScope for the
 * owner and then asks the view to close.
 */
using AC30Scope.Models;
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AC30Scope.ViewModels
{
    class DriveScanVM : INotifyPropertyChanged, IDisposable, IRequestCloseViewModel
    {
        #region Fields
        RelayCommand<DriveScanCommandName> driveScanCommand;
        ObservableCollection<ISimpleDriveInfo> driveList = new ObservableCollection<ISimpleDriveInfo>();
        IDriveBrowser4 driveBrowser;
        IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        ObservableCollection<INetworkAdapter> networkAdapters = new ObservableCollection<INetworkAdapter>();
        #endregion
        #region Events
        public event EventHandler OnAddDriveScope;
        public event RoutedEventHandler RequestClose;
        #endregion
        #region Properties
        /// <summary>
        /// Provide a sorted list of drives
        /// </summary>
        public ICollectionView DriveList
        {
            get
            {
                // WPF keeps one default view per source collection, so the ascending DriveName
                // sort applies wherever the browser's list is bound.
                ICollectionView iCV = CollectionViewSource.GetDefaultView(driveBrowser.DriveList);
                iCV.SortDescriptions.Add(new SortDescription("DriveName", ListSortDirection.Ascending));
                return iCV;
            }
        }

        public bool DriveNotSelected
        {
            get
            {
                // Kept in step by the SelectedDrive setter, which raises this property's
                // notification as well.
                return (SelectedDrive == null);
            }
        }

        public ObservableCollection<INetworkAdapter> NetworkAdapters
        {
            get
            {
                return networkAdapters;
            }
        }

        /// <summary>
        /// Whether the subnet of the network adapters is scanned
        /// </summary>
        public bool ScanSubNet
        {
            get
            {
                // No state is stored here; the subnet settings live in the browser and are only
                // relayed with notifications.
                return driveBrowser.ScanSubNet;
            }
            set
            {
                driveBrowser.ScanSubNet = value;
                OnPropertyChanged("ScanSubNet");
            }
        }

        /// <summary>
        /// The specific subnet of the network adapters being scanned
        /// </summary>
        public string SubNetToScan
        {
            get
            {
                return driveBrowser.SubnetToScan;
            }
            set
            {
                driveBrowser.SubnetToScan = value;
                OnPropertyChanged("SubNetToScan");
            }
        }

        /// <summary>
        /// The currently selected drive
        /// </summary>
        public ISimpleDriveInfo5 SelectedDrive
        {
            get
            {
                // The 'as' cast gives null when the browser's selection does not implement
                // ISimpleDriveInfo5, and the command guards then treat it as no selection.
                return driveBrowser.SelectedDrive as ISimpleDriveInfo5;
            }
            set
            {
                driveBrowser.SelectedDrive = value;
                OnPropertyChanged("SelectedDrive");
                OnPropertyChanged("DriveNotSelected");
            }
        }
        #endregion
        #region Constructor
        public DriveScanVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            // The factory's browser must implement IDriveBrowser4. The handler is attached before
            // FindDrives, so a selection made during the first search still refreshes
            // SelectedDrive.
            driveBrowser = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateDriveBrowser() as IDriveBrowser4;
            driveBrowser.OnDriveSelected += DriveBrowser_OnDriveSelected;
            driveBrowser.FindDrives();
        }

        private void DriveBrowser_OnDriveSelected(object sender, EventArgs e)
        {
            OnPropertyChanged("SelectedDrive");
            OnPropertyChanged("DriveNotSelected");
        }
        #endregion
        #region Commands
        public ICommand DriveScanCommand
        {
            get
            {
                if (driveScanCommand == null)
                {
                    // Both delegates receive the command parameter, so this one instance serves
                    // every button, each of which passes its own DriveScanCommandName.
                    driveScanCommand = new RelayCommand<DriveScanCommandName>(ExecuteDriveScanCommand, CanExecuteDriveScanCommand);
                }
                return driveScanCommand;
            }
        }
        /// <summary>
        /// Are all the requirements satisfied for this function to execute.
        /// Some of these commands require a selected drive, the others do not.
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns></returns>
        bool CanExecuteDriveScanCommand(DriveScanCommandName commandName)
        {
            // FIND and any unlisted name are always allowed; for example, WINK with no drive
            // selected returns false and its button is disabled.
            switch (commandName)
            {
                case DriveScanCommandName.WINK:
                case DriveScanCommandName.GOTOWEBPAGE:
                case DriveScanCommandName.ADDSCOPE:
                    return (SelectedDrive != null);
                default:
                    return true;
            }
        }
        /// <summary>
        /// Call a function or set the next viewmodel.
        /// </summary>
        /// <param name="commandName">Name of the command that is executing</param>
        void ExecuteDriveScanCommand(DriveScanCommandName commandName)
        {
            // Names without a case fall through and do nothing.
            switch (commandName)
            {
                case DriveScanCommandName.FIND:
                    driveBrowser.FindDrives();
                    break;
                case DriveScanCommandName.WINK:
                    driveBrowser.WinkDrive(SelectedDrive);
                    break;
                case DriveScanCommandName.GOTOWEBPAGE:
                    driveBrowser.GotoDriveWebPage(SelectedDrive);
                    break;
                case DriveScanCommandName.ADDSCOPE:           
                    AddScope();
                    break;
            }
        }
        #endregion
        #region AddScope
        public void AddScope()
        {
            // Subscribers run synchronously before RequestClose, so they can still read
            // SelectedDrive while the window is open.
            OnAddDriveScope?.Invoke(this, new EventArgs());
            RequestClose?.Invoke(this, new RoutedEventArgs());
        }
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
        public void Dispose()
        {
            if (driveBrowser != null)
            {
                driveBrowser.OnDriveSelected -= DriveBrowser_OnDriveSelected;
                // The browser is released through the factory rather than disposed directly, and
                // only after its handler has been removed.
                projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.DestroyDriveBrowser();
            }
        }
        #endregion
    }
}

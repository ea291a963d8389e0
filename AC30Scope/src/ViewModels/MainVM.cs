/*
 * Holds the main window's state: one child view model per screen, each created on first read, and
 * a SelectedVM that says which one is on screen. Every child gets the archive service provider
 * passed to the constructor, and the viewer and collection also get the print service. Opening a
 * file loads data into the viewer and selects it only if the read succeeds. The collection's
 * events select it when a scope is added to an empty window and clear the selection when it asks
 * to close. Dispose calls Dispose on the chart, scan and collection children that were created.
 */
using Seldelio.Common.Command;
using Seldelio.DctEthernetComms.Interfaces;
using System;

using System.Windows.Input;
using System.Windows;

namespace AC30Scope.ViewModels
{
    internal class MainVM : System.ComponentModel.INotifyPropertyChanged, IRequestCloseViewModel, IDisposable
    {
        #region Events

        public event RoutedEventHandler RequestClose;

        #endregion

        #region Local Variables

        RelayCommand openScopeDataFileCommand;
        RelayCommand showAddScopeCommand;

        object selectedVM;

        IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        IWpfPrintAndExportService printService;

        DriveScopeViewerVM driveScopeViewerVM;
        DriveScopeCollectionVM driveScopeCollectionVM;
        DriveScanVM driveScanVM;
        DriveChartVM driveChartVM;

        #endregion

        #region Properties


        #region VM

        /// <summary>
        /// Built on the first read so the child exists only once a view binds to it; later reads
        /// return the same instance.
        /// </summary>
        public DriveChartVM DriveChartVM
        {
            get 
            { 
                if (driveChartVM == null)
                {
                    driveChartVM = new DriveChartVM(projectArchiveSvcFactoryProvider);

                }

                return driveChartVM;
            }
        }

        public DriveScanVM DriveScanVM
        {
            get
            {
                if (driveScanVM == null)
                {
                    driveScanVM = new DriveScanVM(projectArchiveSvcFactoryProvider);

                }

                return driveScanVM;
            }
        }

        public DriveScopeCollectionVM DriveScopeCollectionVM
        {
            get
            {
                if (driveScopeCollectionVM == null)
                {
                    driveScopeCollectionVM = new DriveScopeCollectionVM(projectArchiveSvcFactoryProvider, printService);
                    // Handlers are attached only here, at creation, so each event is subscribed
                    // once however often the property is read.
                    driveScopeCollectionVM.RequestClose += new RoutedEventHandler(DriveScopeCollectionVM_RequestClose);
                    driveScopeCollectionVM.OnScopeAdded += DriveScopeCollectionVM_OnScopeAdded;
                }

                return driveScopeCollectionVM;
            }
        }

        /// <summary>
        /// Switches to the collection only when nothing is shown, so an open viewer is not
        /// replaced; with the viewer showing, adding a scope leaves SelectedVM on the viewer.
        /// </summary>
        private void DriveScopeCollectionVM_OnScopeAdded(object sender, RoutedEventArgs e)
        {
            if (SelectedVM == null)
            {
                SelectedVM = this.DriveScopeCollectionVM;
            }
        }

        /// <summary>
        /// A null selection returns the window to its empty state, and the setter's change notice
        /// updates the bound view.
        /// </summary>
        private void DriveScopeCollectionVM_RequestClose(object sender, RoutedEventArgs e)
        {
            SelectedVM = null;
        }

        public DriveScopeViewerVM DriveScopeViewerVM
        {
            get 
            {
                if (driveScopeViewerVM == null)
                {
                    driveScopeViewerVM = new DriveScopeViewerVM(projectArchiveSvcFactoryProvider, printService);
                    driveScopeViewerVM.RequestClose += new System.Windows.RoutedEventHandler(DriveScopeViewerVM_RequestClose);
                }

                return driveScopeViewerVM; 
            }
        }

        private void DriveScopeViewerVM_RequestClose(object sender, RoutedEventArgs e)
        {
            SelectedVM = null;
        }

        /// <summary>
        /// Holds the child view model on screen, or null for none; the setter raises
        /// PropertyChanged even when the value is unchanged.
        /// </summary>
        public object SelectedVM
        {
            get { return selectedVM; }
            set
            {
                selectedVM = value;
                OnPropertyChanged("SelectedVM");
            }
        }

        public string MainWindowTitle
        {
            get { return "Seldelio Drive Scope V2 (" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")"; }
        }

        #endregion

        #endregion
        
        #region Constructor, Destructor

        /// <summary>
        /// Dependencies are only stored here and handed to each child when that child is first
        /// read.
        /// </summary>
        public MainVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider, IWpfPrintAndExportService printService)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            this.printService = printService;
        }

        #endregion

        #region Command Definitions
        public System.Windows.Input.ICommand OpenScopeDataFileCommand
        {
            get
            {
                if (this.openScopeDataFileCommand == null)
                {
                    // Created once and cached; its can-execute always returns true, so the command
                    // is always enabled.
                    this.openScopeDataFileCommand = new RelayCommand(() => this.OpenScopeDataFile(), () => this.CanOpenScopeDataFile);
                }
                
                return this.openScopeDataFileCommand;
            }
        }

        public void OpenScopeDataFile()
        {
            // Reading the property creates the viewer if needed; when ReadScopeData returns false
            // the current screen stays selected.
            if (DriveScopeViewerVM.ReadScopeData() == true)
                this.SelectedVM = this.DriveScopeViewerVM;
        }

        private bool CanOpenScopeDataFile
        {
            get
            {
                return true;
            }
        }



        public System.Windows.Input.ICommand ShowAddScopeCommand
        {
            get
            {
                if (this.showAddScopeCommand == null)
                {
                    this.showAddScopeCommand = new RelayCommand(() => this.ShowAddScope(), () => this.CanShowAddScope);
                }

                return this.showAddScopeCommand;
            }
        }

        public void ShowAddScope()
        {
            // SelectedVM is not set here; it changes only through the collection's OnScopeAdded
            // and RequestClose handlers.
            this.DriveScopeCollectionVM.ShowAddScope();
        }

        private bool CanShowAddScope
        {
            get
            {
                return true;
            }
        }


        #endregion Command Definitions

        #region INotifyPropertyChanged        

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the null check makes this do nothing.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion

        public void Dispose()
        {
            // The null checks skip children that were never read, so only created ones are
            // disposed.
            if (this.driveChartVM != null)
                this.driveChartVM.Dispose();

            if (this.driveScanVM != null)
                this.driveScanVM.Dispose();

            if (this.driveScopeCollectionVM != null)
                this.driveScopeCollectionVM.Dispose();
        }
    }
}

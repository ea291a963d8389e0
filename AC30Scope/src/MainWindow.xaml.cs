/*
 * Hosts the main view model. The window raises its own process priority, publishes itself through
 * a shared static, and sets its title from the executing assembly. MainVM is created lazily on
 * Loaded, its close request is routed back to Close, and it is disposed when the window closes.
 */
using AC30Scope.ViewModels;
using Seldelio.DctEthernetComms.Scope;
using SciChart.Charting.Visuals;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AC30Scope
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        MainVM vm;

        public MainWindow()
        {
            // Priority is set on the whole process, so it applies to every thread in it, not only
            // the UI thread.
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
            InitializeComponent();

            // Stores this window in a static field of the comms library's Global class.
            Seldelio.DctEthernetComms.Common.Global.TheMainWindow = this;

            MainWindow_SetCaption();

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // vm is only assigned in Loaded, so a window closed before loading has nothing to
            // dispose.
            if (vm != null)
            {
                vm.Dispose();
            }
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once. This check stops a second MainVM from being
            // built and RequestClose from being subscribed twice.
            if (vm == null)
            {
                vm = new MainVM(new WizardManager(), new PrintAndExportService());

                if (vm != null)
                {
                    vm.RequestClose += new RoutedEventHandler(MainWindow_RequestClose);
                }
            }

            this.DataContext = vm;
        }

        void MainWindow_RequestClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MainWindow_SetCaption()
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            Version version = assem.GetName().Version;

            FileInfo fi = new FileInfo(assem.Location);

            // The build stamp is the file system creation time of the assembly file on disk, not a
            // value stored inside the assembly.
            Title = string.Format("AC15-30 Drive Scope  v{0}  [build: {1}]", version.ToString(), fi.CreationTime.ToString(), SciChartSurface.VersionAndLicenseInfo);
        }


        private void Image1_png_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a right click on the image shows the SciChart version and licence details.
            // Other buttons do nothing.
            if (e.ChangedButton == MouseButton.Right)
                MessageBox.Show(SciChartSurface.VersionAndLicenseInfo, SciChartSurface.VersionInfo);
        }
    }
}

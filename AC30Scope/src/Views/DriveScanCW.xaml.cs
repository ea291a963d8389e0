/*
 * A dialog window that closes itself when its data context raises RequestClose. It subscribes once
 * on first load and unsubscribes before closing. A double-click on the window adds a scope for the
 * currently selected drive.
 */
using AC30Scope.ViewModels;
using Seldelio.DctEthernetComms.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AC30Scope.Views
{
    /// <summary>
    /// Interaction logic for DriveScanCW.xaml
    /// </summary>
    public partial class DriveScanCW : Window
    {
        IRequestCloseViewModel vm;

        public DriveScanCW()
        {
            InitializeComponent();

            this.Loaded +=new RoutedEventHandler(DriveScanCW_Loaded);
        }

        void DriveScanCW_Loaded(object sender, RoutedEventArgs e)
        {
            if (vm == null)
            {
                // DataContext must already be set when the window loads. If it does not implement
                // IRequestCloseViewModel, no close wiring happens.
                vm = this.DataContext as IRequestCloseViewModel;

                if (vm != null)
                {
                    vm.RequestClose += new RoutedEventHandler(Vm_RequestClose);
                }
            } 
        }

        void Vm_RequestClose(object sender, RoutedEventArgs e)
        {
            // The handler is removed before closing, so the view model no longer holds a reference
            // to this window.
            vm.RequestClose -= new RoutedEventHandler(Vm_RequestClose);
            this.Close();
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A DataContext of another type, or any exception thrown by AddScope, is caught
                // and its message shown in a message box.
                DriveScanVM dsvm = (DriveScanVM)this.DataContext;
                if (dsvm.SelectedDrive != null)
                {
                    dsvm.AddScope();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }
}

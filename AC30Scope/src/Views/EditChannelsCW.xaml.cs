/*
 * A modal channel-editing dialog. Enter or OK sets DialogResult to true, and Escape or Cancel sets
 * it to false, which closes the window when it was opened with ShowDialog. Choosing a "parameter"
 * XML element in the tree view copies its pno attribute into the ChannelSetupVM taken from the
 * data context on load.
 */
using AC30Scope.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace AC30Scope.Views
{
    public partial class EditChannelsCW : Window
    {
        ChannelSetupVM vm = null;

        public EditChannelsCW()
        {
            InitializeComponent();
            this.KeyDown += new KeyEventHandler(EditChannelsCW_KeyDown);
            this.Loaded += new RoutedEventHandler(EditChannelsCW_Loaded);
        }

        private void EditChannelsCW_Loaded(object sender, RoutedEventArgs e)
        {
            vm = this.DataContext as ChannelSetupVM;
    
        }

        void EditChannelsCW_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CancelKeyPressed();
            }

            if (e.Key == Key.Return)
            {
                OkKeyPressed();
            }
        }

        void OkKeyPressed()
        {
            // Setting DialogResult closes a window shown with ShowDialog. On a window opened with
            // Show, it throws InvalidOperationException.
            this.DialogResult = true;
        }

        private void CancelKeyPressed()
        {
            this.DialogResult = false;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            OkKeyPressed();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelKeyPressed();
        }

        private void treeview_SelectedItemChanged_1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tvi = sender as TreeView;

            if (tvi != null)
            {
                var selParam = tvi.SelectedItem as XmlElement;

                // The name comparison is case-insensitive through ToLower, so "Parameter" also
                // matches. Other elements and non-XML items leave the tag unchanged.
                if (selParam != null && selParam.Name.ToLower() == "parameter")
                {
                    vm.SelectedParameterTag = selParam.Attributes["pno"].Value;
                }
            }
        }
    }
}

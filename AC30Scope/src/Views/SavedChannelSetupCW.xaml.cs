/*
 * Dialog window built from its XAML, whose OK button accepts it.
 */
using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// Interaction logic for SavedChannelSetupCW.xaml
    /// </summary>
    public partial class SavedChannelSetupCW : Window
    {
        public SavedChannelSetupCW()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes a window shown by ShowDialog, which then returns true.
            this.DialogResult = true;
        }
    }
}

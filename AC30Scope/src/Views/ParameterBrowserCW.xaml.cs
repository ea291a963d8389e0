/*
 * Dialog window built from its XAML, whose OK button accepts it.
 */
using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// Interaction logic for ParameterBrowserCW.xaml
    /// </summary>
    public partial class ParameterBrowserCW : Window
    {
        public ParameterBrowserCW()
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

using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// Interaction logic for SavedChannelSetupNameCW.xaml
    /// </summary>
    public partial class SavedChannelSetupNameCW : Window
    {
        /// <summary>
        /// Opens with the given name in the box, ready to accept or change.
        /// </summary>
        public SavedChannelSetupNameCW(string defaultName)
        {
            InitializeComponent();
            this.nameTextBox.Text = defaultName;
        }

        /// <summary>
        /// The name in the box.
        /// </summary>
        public string ChannelSetupName
        {
            get { return this.nameTextBox.Text; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// Interaction logic for EditTriggerCW.xaml
    /// </summary>
    public partial class EditTriggerCW : Window
    {
        public EditTriggerCW()
        {
            InitializeComponent();
        }
    }
}

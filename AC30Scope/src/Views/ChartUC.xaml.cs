/*
 * Code-behind only loads the XAML layout and holds no logic or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using AC30Scope.ViewModels;
using SciChart.Charting.Visuals.Events;

namespace AC30Scope.Views
{
    public partial class ChartUC : UserControl
    {
        public ChartUC()
        {
            InitializeComponent();
        }
    }
}

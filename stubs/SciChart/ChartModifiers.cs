// Stand-in for SciChart's chart modifiers (mouse zoom, axis drag, cross-hair cursor): the XAML
// switches them on and off with IsEnabled; nothing is drawn, so they do nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// Base of the modifiers a chart surface takes in its ChartModifier property.
    /// </summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
    }

    /// <summary>
    /// Several modifiers used together.
    /// </summary>
    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        private readonly ObservableCollection<ChartModifierBase> childModifiers = new ObservableCollection<ChartModifierBase>();

        /// <summary>The modifiers in the group.</summary>
        public ObservableCollection<ChartModifierBase> ChildModifiers
        {
            get { return this.childModifiers; }
        }
    }

    /// <summary>Zooms to a rectangle dragged with the mouse.</summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
    }

    /// <summary>Zooms with the mouse wheel.</summary>
    public class MouseWheelZoomModifier : ChartModifierBase
    {
    }

    /// <summary>Moves or scales the X axis dragged with the mouse.</summary>
    public class XAxisDragModifier : ChartModifierBase
    {
    }

    /// <summary>Moves or scales a Y axis dragged with the mouse.</summary>
    public class YAxisDragModifier : ChartModifierBase
    {
    }

    /// <summary>Shows cross-hairs at the mouse.</summary>
    public class CursorModifier : ChartModifierBase
    {
    }
}

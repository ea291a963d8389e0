/*
 * A TextBox that rewrites its numeric text to a fixed number of decimals whenever Precision is
 * set, once on first load and again each time focus leaves. Parsing and formatting both use the
 * en-US culture, so a decimal point is expected whatever the machine's regional settings.
 * IsSelected is true from GotFocus until LostFocus. The first mouse press on an unfocused box
 * focuses it and selects all of its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Seldelio.Common.WpfCustomControls
{
    public class ValidatingTextBox : TextBox
    {
        /// <summary>
        /// Precision is nullable, and null turns the reformatting off entirely.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision", typeof(int?), typeof(ValidatingTextBox));
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.RegisterAttached("ErrorMessage", typeof(string), typeof(ValidatingTextBox));
        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.RegisterAttached("HasError", typeof(Boolean), typeof(ValidatingTextBox));
        public static DependencyProperty IsSelectedDependencyProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ValidatingTextBox));

        /// <summary>
        /// Gets/sets the precision reflected in the textbox
        /// </summary>
        public int? Precision
        {
            get { return (int?)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree. This flag keeps the
        /// initial reformat to the first load only.
        /// </summary>
        private bool initialized = false;

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedDependencyProperty); }
            set { SetValue(IsSelectedDependencyProperty, value); }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        static ValidatingTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(ValidatingTextBox),
            new FrameworkPropertyMetadata(typeof(ValidatingTextBox)));
        }

        /// <summary>
        /// A fixed culture for both parse and format, so the text is read and written the same way
        /// on every machine.
        /// </summary>
        System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
        public ValidatingTextBox()
        {
            Loaded += new RoutedEventHandler(ValidatingTextBox_Loaded);
            GotFocus += new RoutedEventHandler(ValidatingTextBox_GotFocus);
            LostFocus += new RoutedEventHandler(ValidatingTextBox_LostFocus);
            PreviewMouseDown += new MouseButtonEventHandler(ValidatingTextBox_PreviewMouseDown);
        }

        void ValidatingTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (!initialized)
            {
                SetValueAccordingToPrecision();
                initialized = true;
            }
        }

        private void ValidatingTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsSelected is cleared before the text is reformatted.
            SetValue(ValidatingTextBox.IsSelectedDependencyProperty, false);
            SetValueAccordingToPrecision();
        }

        private void SetValueAccordingToPrecision()
        {
            string val = string.Empty;

            if (Precision != null)
            {
                // Empty text, or text that is not an en-US decimal, makes decimal.Parse throw. The
                // exception is swallowed and the text stays as typed.
                try
                {
                    // Example: Precision 2 with text "3.14159" builds the format "{0:F2}" and
                    // yields "3.14". The text "12" becomes "12.00".
                    val = String.Format(provider, "{0:F" + Precision.Value.ToString() + "}", decimal.Parse(this.GetValue(TextBox.TextProperty).ToString(), provider));

                    // SetCurrentValue keeps any binding on Text in place instead of replacing it
                    // with a local value.
                    SetCurrentValue(TextProperty, val);
                }
                catch
                {
                }
            }
        }

        private void ValidatingTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the TextBox's own mouse handling from moving the
            // caret and undoing the select-all. Once the box is focused, clicks behave normally.
            if (!IsFocused)
            {
                Focus();
                SelectAll();
                e.Handled = true;
            }
        }

        private void ValidatingTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SetValue(ValidatingTextBox.IsSelectedDependencyProperty, true);
        }


    }
}

/*
 * Shows one unit of the time picker as a text box bound to a BaseTime. Only digit keys, Decimal
 * and key code 188 reach the box. Every text change is clamped to the range of the BaseTime's
 * values and stored as its selected value. Tab and Enter release focus, with Tab first asking the
 * parent to focus the next column. The keyboard show and hide handlers pass the occluded height,
 * or zero, to the parent.
 */
using System;
using System.Linq;
using MisaNor.Core.TimePicker.Models.Time;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using MisaNor.UWP.Extensions;

namespace MisaNor.UWP.TimePicker.Controls
{
    public sealed partial class TimePickerElement
    {
        public BaseTime BaseTime { get; set; }
        public TimePickerControl ParentControl { get; set; }

        private readonly string _title;

        private Thickness _oldThickness;

        private void OnHiding(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            ParentControl.SetSoftKeyboardPosition(0);
        }

        private void OnShowing(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            var height = (int)args.OccludedRect.Height;
            ParentControl.SetSoftKeyboardPosition(height);
        }

        private TextBox _textBox;

        /// <summary>
        /// The bounds come from the first and last entries of Values, so the list is read as
        /// ascending and must not be empty. Example: with values 0 to 59, typing 75 rewrites the
        /// text to 59 and selects 59. Text that is not an integer is cleared and leaves the
        /// selection unchanged.
        /// </summary>
        private void SetValue()
        {
            if (_textBox == null) return;

            var myNumber = _textBox.Text;
            var number = 0;

            var minimum = BaseTime.Values[0].Value;
            var maximum = BaseTime.Values.Last().Value;

            if (int.TryParse(myNumber, out number))
            {
                if (number < minimum) number = minimum;
                if (number > maximum) number = maximum;

                _textBox.Text = number.ToString();

                BaseTime.SelectedValue = number;
            }
            else
            {
                _textBox.Text = string.Empty;
            }
        }

        private void TextBox_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Tab)
            {
                e.Handled = true;

                ParentControl.ChangeTab(this);
                DismissFocus();
            }
            else if (e.Key == Windows.System.VirtualKey.Enter)
            {
                DismissFocus();
            }
            else
            {
                // Marking other keys as handled stops them from reaching the text box.
                e.Handled = !((TextBox)sender).IsDigitKey(e.Key) && e.Key != Windows.System.VirtualKey.Decimal &&
                            (int)e.Key != 188;
            }
        }

        private void TextBoxOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            SetValue();
        }
    }
}

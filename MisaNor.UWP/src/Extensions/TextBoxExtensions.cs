/*
 * Provides a TextBox extension that treats a virtual key as numeric input: top-row digits, keypad
 * digits, the keypad decimal key, and the raw period and comma key codes.
 */
using Windows.System;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Extensions
{
    public static class TextBoxExtensions
    {
        /// <summary>
        /// These are raw key codes, compared against the key cast to int.
        /// </summary>
        private const int OemCommaKey = 188;
        private const int OemPeriodKey = 190;

        public static bool IsDigitKey(this TextBox tb, VirtualKey key)
        {
            return (key >= VirtualKey.Number0 && key <= VirtualKey.Number9)
                || (key >= VirtualKey.NumberPad0 && key <= VirtualKey.NumberPad9)
                || key.Equals(VirtualKey.Decimal)
                || (int)key == OemPeriodKey || (int)key == OemCommaKey;
        }
    }
}

/*
 * Sets the text colour of a discount text box from its state. Locked boxes take the app red
 * resource, and there is no fallback colour for states that are not listed. The Native class wraps
 * the converter for XAML bindings.
 */
using MisaNor.Core.Wrapper.Orders.Detail;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class NativeDiscountTextBoxStateToColorConverter : MvxNativeValueConverter<DiscountTextBoxStateToColorConverter>
    {
    }

    public class DiscountTextBoxStateToColorConverter : MvxValueConverter<DiscountTextBoxState, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(DiscountTextBoxState value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                // Enabled and Manually both give black, so these two states cannot be told apart
                // by colour.
                case DiscountTextBoxState.Enabled:
                    return new SolidColorBrush(Colors.Black);

                case DiscountTextBoxState.Manually:
                    return new SolidColorBrush(Colors.Black);

                // Calculated values are greyed to mark them as set by the system.
                case DiscountTextBoxState.Calculated:
                        return new SolidColorBrush(Colors.Gray);

                case DiscountTextBoxState.Locked:
                    // Locked fields use the app red; the resource must hold a Color.
                    Color red = (Color)Windows.UI.Xaml.Application.Current.Resources["PrineroRedBase"];
                    return new SolidColorBrush(red);

                // Unlike the other state converters, this one has no fallback brush: any state not
                // listed throws ArgumentOutOfRangeException while the binding is evaluated.
                default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }
    }
}

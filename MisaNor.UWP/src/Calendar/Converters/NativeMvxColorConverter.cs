/*
 * Exposes the color converter to XAML as a native UWP converter.
 */
using MvvmCross.Platforms.Uap.Converters;

namespace MisaNor.UWP.Calendar.Converters
{
    public class NativeMvxColorConverter : MvxNativeValueConverter<MvxColorConverter>
    {
    }
}

/*
 * Exposes BaseOrderToOrderTypeConverter to XAML as a native UWP value converter.
 */
using MvvmCross.Platforms.Uap.Converters;

namespace MisaNor.UWP.Converters
{
    public class NativeBaseOrderToOrderTypeConverter : MvxNativeValueConverter<BaseOrderToOrderTypeConverter>
    {
    }
}

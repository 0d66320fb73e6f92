/*
 * Exposes TrimFileNameConverter to XAML as a native UWP value converter.
 */
using MvvmCross.Platforms.Uap.Converters;

namespace MisaNor.UWP.Converters
{
    public class NativeTrimFileNameConverter : MvxNativeValueConverter<TrimFileNameConverter>
    {
    }
}

using MvvmCross.Platforms.Uap.Converters;

namespace MisaNor.UWP.Converters
{
    /// <summary>
    /// Exposes the shared BoolToPrineroRedConverter to XAML as a native UWP value converter.
    /// </summary>
    public class NativeBoolToCydarixRedConverter : MvxNativeValueConverter<BoolToPrineroRedConverter>
    {
    }
}

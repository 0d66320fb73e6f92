// Stand-in for MvvmCross' UWP platform (MvvmCross.Platforms.Uap.Converters.MvxNativeValueConverter<T>): a XAML value
// converter that hands each call on to an MvvmCross value converter, the language read as a culture.
using System;
using System.Globalization;
using MvvmCross.Converters;
using Windows.UI.Xaml.Data;

namespace MvvmCross.Platforms.Uap.Converters
{
    public class MvxNativeValueConverter<T> : IValueConverter where T : IMvxValueConverter, new()
    {
        private readonly T _wrapped = new T();

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return _wrapped.Convert(value, targetType, parameter, ToCulture(language));
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return _wrapped.ConvertBack(value, targetType, parameter, ToCulture(language));
        }

        private static CultureInfo ToCulture(string language)
        {
            return string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture : new CultureInfo(language);
        }
    }
}

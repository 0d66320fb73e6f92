/*
 * Gives a white brush for selected items and a black one otherwise, creating a new brush on each
 * call.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class SelectedToColorConverter : MvxValueConverter<bool, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(bool selected, Type targetType, object parameter, CultureInfo culture)
        {
            return selected ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Black);
        }
    }
}

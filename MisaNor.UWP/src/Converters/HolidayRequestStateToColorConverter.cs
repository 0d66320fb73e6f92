/*
 * Turns a holiday request state into a text brush for XAML bindings. The Native class wraps the
 * converter, and a new brush is created on each call.
 */
using MisaNor.Core.Models.Holidays;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class NativeHolidayRequestStateToColorConverter : MvxNativeValueConverter<HolidayRequestStateToColorConverter>
    {
    }

    /// <summary>
    /// Holiday request text colour: green when accepted, red when rejected, black for all undecided
    /// and other states.
    /// </summary>
    public class HolidayRequestStateToColorConverter : MvxValueConverter<HolidayRequestState, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(HolidayRequestState value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case HolidayRequestState.Undecided:
                // Transfered is grouped with Undecided, so a request that has been passed on but
                // not yet decided still shows black.
                case HolidayRequestState.Transfered:
                    return new SolidColorBrush(Colors.Black);

                case HolidayRequestState.Accepted:
                    return new SolidColorBrush(Colors.DarkGreen);

                case HolidayRequestState.Rejected:
                    return new SolidColorBrush(Colors.DarkRed);

                // The default case lets the converter handle states not listed here without
                // throwing.
                default:
                    return new SolidColorBrush(Colors.Black);
            }
        }
    }
}

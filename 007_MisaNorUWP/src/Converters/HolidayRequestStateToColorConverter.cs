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
    /// Holiday request text colour: green when approved, red when refused, black for all pending
    /// and other states.
    /// </summary>
    public class HolidayRequestStateToColorConverter : MvxValueConverter<HolidayRequestState, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(HolidayRequestState value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case HolidayRequestState.Pending:
                case HolidayRequestState.ApprovalPending:
                case HolidayRequestState.CancelationApprovalPending:
                case HolidayRequestState.CancelationResent:
                    return new SolidColorBrush(Colors.Black);

                case HolidayRequestState.Approved:
                    return new SolidColorBrush(Colors.DarkGreen);

                case HolidayRequestState.Refused:
                    return new SolidColorBrush(Colors.DarkRed);

                default:
                    return new SolidColorBrush(Colors.Black);
            }
        }
    }
}

/*
 * Picks a text brush for a nullable customer state so that text stays readable on the background
 * from the colour converter. Only the white Unkown background gets black text; every other case
 * gets white.
 */
using MisaNor.Core.Models.Customers;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class NativeCustomerStateToForegroundConverter : MvxNativeValueConverter<CustomerStateToForegroundConverter>
    {
    }

    public class CustomerStateToForegroundConverter : MvxValueConverter<CustomerState?, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(CustomerState? value, Type targetType, object parameter, CultureInfo culture)
        {
            // No state gives white text, which matches the DodgerBlue background used for null.
            if (!value.HasValue) return new SolidColorBrush(Colors.White);

            switch (value.Value)
            {
                case CustomerState.Unkown:
                    return new SolidColorBrush(Colors.Black);
                case CustomerState.A:
                case CustomerState.B:
                case CustomerState.Bplus:
                case CustomerState.C:
                default:
                    return new SolidColorBrush(Colors.White);
            }
        }
    }
}

/*
 * Picks a background brush for a nullable customer state. No state gives DodgerBlue, each known
 * state has a fixed colour, and any other value gives black. Every call returns a new brush.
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
    public class NativeCustomerStateToColorConverter : MvxNativeValueConverter<CustomerStateToColorConverter>
    {
    }

    public class CustomerStateToColorConverter : MvxValueConverter<CustomerState?, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(CustomerState? value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Null is kept apart from Unkown: no value gives DodgerBlue, whereas Unkown gives
            // white.
            if (!value.HasValue) return new SolidColorBrush(Colors.DodgerBlue);

            switch (value.Value)
            {
                case CustomerState.Unkown:
                    return new SolidColorBrush(Colors.White);
                case CustomerState.A:
                    return new SolidColorBrush(Colors.Blue);
                case CustomerState.B:
                    return new SolidColorBrush(Colors.Green);
                // Bplus is orange here, while the map pin image for the same state is yellow.
                case CustomerState.Bplus:
                    return new SolidColorBrush(Colors.Orange);
                case CustomerState.C:
                    return new SolidColorBrush(Colors.Red);

                default:
                    return new SolidColorBrush(Colors.Black);
            }
        }
    }
}

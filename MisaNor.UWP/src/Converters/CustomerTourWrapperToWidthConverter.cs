/*
 * Chooses a column width for a customer tour row from two app resources: the narrower icon width
 * when the customer has another tour, and the normal tour width otherwise.
 */
using MisaNor.Core.Wrapper.Tours;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class NativeCustomerTourWrapperToWidthConverter : MvxNativeValueConverter<CustomerTourWrapperToWidthConverter>
    {
    }

    public class CustomerTourWrapperToWidthConverter : MvxValueConverter<CustomerTourWrapper, double>
    {
        protected override double Convert(CustomerTourWrapper value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both resources are read on every call and must hold doubles, or the cast throws.
            var normalWidth = (double)Windows.UI.Xaml.Application.Current.Resources["TMColumnTourWidth"];
            var compressedWidth = (double)Windows.UI.Xaml.Application.Current.Resources["TMColumnTourIconWidth"];

            return value.HasOtherTour ? compressedWidth : normalWidth;
        }
    }
}

/*
 * Shows customer details only for reports whose exact runtime type is CustomerContactReport. The
 * "invert" parameter flips the result.
 */
using System;
using System.Globalization;
using MisaNor.Core.Models.Reports;
using MvvmCross.Converters;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class ReportTypeToCustomerDetailVisibilityConverter : MvxValueConverter<SingleReport, Visibility>
    {
        protected override Visibility Convert(SingleReport value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility returnValue = Visibility.Collapsed;

            // The exact type comparison means subclasses of CustomerContactReport stay Collapsed,
            // and a null value throws here.
            if (value.GetType() == typeof(CustomerContactReport))
            {
                returnValue = Visibility.Visible;
            }

            //  if parameter is present and is 'invert',  return the inverted visibility
            if (parameter is string && (parameter as string).Trim().ToLower().Equals("invert"))
            {
                return (returnValue == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
            }

            return returnValue;
        }
    }
}

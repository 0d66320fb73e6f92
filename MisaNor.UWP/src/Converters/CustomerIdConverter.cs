/*
 * Converts customer ids between a stored 10-character zero-padded form and a shorter display form,
 * both for bindings and through static helpers.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeCustomerIdConverter : MvxNativeValueConverter<CustomerIdConverter>
    {
    }

    public class CustomerIdConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(value)) return value;

            // Example: "4711" pads to "0000004711", then one leading zero is dropped, giving
            // "000004711". A 10-digit id that does not start with 0 stays unchanged, and longer
            // ids are not padded.
            value = value.PadLeft(10, '0');
            return value.StartsWith("0") ? value.Substring(1) : value;
        }

        protected override string ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(value)) return value;

            // Undoes the display form by padding back to ten characters; blank input is returned
            // as is.
            return value.PadLeft(10, '0');
        }

        /// <summary>
        /// The static helpers create a fresh converter and pass null type, parameter and culture,
        /// none of which the conversion reads.
        /// </summary>
        public static string Convert(string value)
        {
            CustomerIdConverter converter = new CustomerIdConverter();
            return converter.Convert(value, null, null, null);
        }

        public static string ConvertBack(string value)
        {
            CustomerIdConverter converter = new CustomerIdConverter();
            return converter.ConvertBack(value, null, null, null);
        }
    }
}

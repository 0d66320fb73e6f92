/*
 * Two-way binding between a double and its German-formatted text, which uses a comma as the
 * decimal separator.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeDoubleToStringConverter : MvxNativeValueConverter<DoubleToStringConverter>
    {
    }

    public class DoubleToStringConverter : MvxValueConverter<double, string>
    {
        protected override string Convert(double value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always formats with de-DE whatever the binding culture, so 1234.5 becomes "1234,5".
            // The default format adds no group separator.
            return value.ToString(new System.Globalization.CultureInfo("de-DE")); ;
        }

        protected override double ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            double result = 0.0;
            // Parsing uses de-DE, matching the display; unparsable text becomes 0.
            var success = double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, new CultureInfo("de-DE"), out result);
            if (success)
            {
                return result;
            } else
            {
                // Empty or invalid input therefore writes 0 back to the source rather than leaving
                // the old value in place.
                return 0.0;
            }
        }
    }
}

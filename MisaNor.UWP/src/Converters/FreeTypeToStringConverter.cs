/*
 * Maps the free type of an order line to and from two-letter German codes for display and entry.
 * Both directions throw ArgumentOutOfRangeException for values they do not know, so the two
 * switches must cover the same cases.
 */
using MisaNor.Core.Models.Orders;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeFreeTypeToStringConverter : MvxNativeValueConverter<FreeTypeToStringConverter>
    {
    }

    public class FreeTypeToStringConverter : MvxValueConverter<FreeType, string>
    {
        protected override string Convert(FreeType state, Type targetType, object parameter, CultureInfo culture)
        {
            switch (state)
            {
                // None shows as an empty string, which ConvertBack maps back to None.
                case FreeType.None:             return string.Empty;
                case FreeType.FreeGood:         return "NR";
                case FreeType.Sample:           return "MU";
                case FreeType.SampleIntern:     return "MI";
                case FreeType.Contingent:       return "KO";
                case FreeType.Replacement:      return "ER";
                default:                        throw new ArgumentOutOfRangeException("FreeTypeToStringConverter::Convert::Unkown Type-" + state);
            }
        }

        protected override FreeType ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input is upper-cased first, so "nr", "Nr" and "Natural Rabatt" all give FreeGood.
            // Each code is also accepted as its full German name.
            switch (value.ToUpper())
            {
                case "NR":
                case "NATURAL RABATT":
                    return FreeType.FreeGood;

                case "MU":
                case "MUSTER":
                    return FreeType.Sample;

                case "MI":
                case "MUSTER INNENDIENST":
                    return FreeType.SampleIntern;

                case "KO":
                case "KONTINGENT":
                    return FreeType.Contingent;

                case "ER":
                case "ERSATZ":
                    return FreeType.Replacement;

                // Only the exact empty string maps to None. Whitespace such as " " is not trimmed,
                // so it reaches the default case and throws.
                case "":
                    return FreeType.None;

                default:
                    throw new ArgumentOutOfRangeException("FreeTypeToStringConverter::ConvertBack::Unkown Type-" + value);
            }
        }
    }
}

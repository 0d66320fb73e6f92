using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeDiscountKindToHeaderConverter : MvxNativeValueConverter<DiscountKindToHeaderConverter>
    {
    }

    /// <summary>
    /// Header for the discount column: net-price discounts are in euro, every other kind
    /// is a cash discount in percent.
    /// </summary>
    public class DiscountKindToHeaderConverter : MvxValueConverter<Core.Models.CustomerConditions.DiscountKind, string>
    {
        protected override string Convert(Core.Models.CustomerConditions.DiscountKind value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == Core.Models.CustomerConditions.DiscountKind.NetPrice ? "€ Nettopreis" : "% Barrabatt";
        }
    }
}

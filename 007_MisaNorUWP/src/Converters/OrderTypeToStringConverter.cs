using System;
using System.Globalization;
using MisaNor.Core.Models.Orders;
using MvvmCross.Converters;


namespace MisaNor.UWP.Converters
{
    public class OrderTypeToStringConverter : MvxValueConverter<OrderType, string>
    {
        /// <summary>
        /// The labels must stay identical to the ConvertBack keys, or a round trip throws.
        /// </summary>
        protected override string Convert(OrderType state, Type targetType, object parameter, CultureInfo culture)
        {
            switch (state)
            {
                case OrderType.OrderCase:
                    return "Auftrag mit Besuch";
                case OrderType.Team:
                    return "Auftrag ohne Besuch";
                case OrderType.InfoMaterial:
                    return "";
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        /// <summary>
        /// Matching is case-insensitive; a null value throws before the switch.
        /// </summary>
        protected override OrderType ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value.ToLower())
            {
                case "auftrag mit besuch":
                    return OrderType.OrderCase;
                case "auftrag ohne besuch":
                    return OrderType.Team;
                // The empty label maps back to InfoMaterial, mirroring Convert.
                case "":
                    return OrderType.InfoMaterial;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}

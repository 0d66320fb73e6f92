/*
 * Converts both ways between OrderType and the German labels that BaseOrderToOrderTypeConverter
 * also uses for plain orders. An unlisted value throws in either direction.
 */
using System;
using System.Globalization;
using MisaNor.Core.Models.Orders;
using MvvmCross.Converters;


namespace MisaNor.UWP.Converters
{
    public class OrderTypeToStringConverter : MvxValueConverter<OrderType, string>
    {
        protected override string Convert(OrderType state, Type targetType, object parameter, CultureInfo culture)
        {
            switch (state)
            {
                case OrderType.OrderWithVisit:
                    return "Auftrag mit Besuch";
                case OrderType.OrderWithoutVisit:
                    return "Auftrag ohne Besuch";
                case OrderType.Unknown:
                    return "";
                default:
                    // Any enum value without a case throws instead of returning a default label.
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        protected override OrderType ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // The input is lower-cased before matching, so "AUFTRAG MIT BESUCH" still gives
            // OrderWithVisit; a null value throws from ToLower before the switch is reached.
            switch (value.ToLower())
            {
                case "auftrag mit besuch":
                    return OrderType.OrderWithVisit;
                case "auftrag ohne besuch":
                    return OrderType.OrderWithoutVisit;
                // The empty label maps back to Unknown, mirroring Convert.
                case "":
                    return OrderType.Unknown;
                default:
                    // Text matching none of the labels throws rather than falling back to Unknown.
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}

/*
 * Produces a German type label for an order. An Order is labelled by its OrderType, and an
 * OrderSeminar by which of its two shopping-cart lists hold items. Null and any other BaseOrder
 * subtype get the fallback label.
 */
using System;
using System.Globalization;
using System.Linq;
using MisaNor.Core.Models.Orders;
using MvvmCross.Converters;

namespace MisaNor.UWP.Converters
{
    public class BaseOrderToOrderTypeConverter : MvxValueConverter<BaseOrder, string>
    {
        protected override string Convert(BaseOrder value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both casts yield null for a null value or for a different subtype, which routes the
            // value to the fallback label at the end.
            var order = value as Order;
            var seminar = value as OrderSeminar;

            if (order != null)
                switch (order.OrderType)
                {
                    case OrderType.OrderWithVisit:
                        return "Auftrag mit Besuch";
                    case OrderType.OrderWithoutVisit:
                        return "Auftrag ohne Besuch";
                    case OrderType.Unknown:
                        // Orders of unknown type get no label at all.
                        return "";
                    default:
                        // An OrderType with no case throws instead of falling through to the
                        // fallback label.
                        throw new ArgumentOutOfRangeException("state");
                }
            else if (seminar != null)
            {
                // Both lists non-empty gives the two-line combined label; seminars only gives
                // "Seminar"; consultant use only gives "Fachberatereinsatz"; a seminar where both
                // lists are null or empty falls through to the fallback.
                if (seminar.ShoppingCartItemSeminar != null && seminar.ShoppingCartItemSeminar.Any())
                {
                    if (seminar.ShoppingCartItemConsultantUse != null && seminar.ShoppingCartItemConsultantUse.Any())
                    {
                        return "Seminar und \nFachberatereinsatz";
                    }
                    return "Seminar";
                }
                else if (seminar.ShoppingCartItemConsultantUse != null && seminar.ShoppingCartItemConsultantUse.Any())
                {
                    return "Fachberatereinsatz";
                }
            }

            // Reached only for null, for subtypes other than Order and OrderSeminar, and for
            // seminars with no items in either list.
            return "unbekannter Auftragstyp";
        }
    }
}

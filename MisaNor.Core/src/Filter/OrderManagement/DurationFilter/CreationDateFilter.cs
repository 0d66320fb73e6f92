/*
 * Two date-range filters over orders: one tests CreationDate, the other DateOfDelivery, which only
 * Order items carry. Each has a list overload that returns the items inside the inclusive From to
 * Until range. Each also has a per-item overload that returns true for exactly the items the list
 * overload leaves out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Filter.OrderManagement.DurationFilter
{
    public class CreationDateFilter : BaseFilter<BaseOrder>
    {
        /// <summary>
        /// Set only in the two-argument constructor; later changes to From or Until do not alter
        /// it, and the parameterless constructor leaves it unset.
        /// </summary>
        private readonly string _name;

        public DateTime From { get; set; }
        public DateTime Until { get; set; }

        public CreationDateFilter()
        {
        }

        public CreationDateFilter(DateTime from, DateTime until)
        {
            From = from;
            Until = until;
            // Dates are shown as two-digit day, month and year.
            _name = "Erstellungszeitraum: " + From.ToString("dd.MM.yy") + " - " + Until.ToString("dd.MM.yy");
        }

        public override string Name => _name;

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            // The full DateTime is compared, so an Until at midnight excludes items created later
            // that same day.
            return orderlist.Where(item => From <= item.CreationDate && Until >= item.CreationDate).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            return item.CreationDate < From || item.CreationDate > Until;
        }
    }

    public class DeliveryDateFilter : BaseFilter<BaseOrder>
    {
        private readonly string _name;

        public DateTime From { get; set; }
        public DateTime Until { get; set; }

        public DeliveryDateFilter()
        {
        }

        public DeliveryDateFilter(DateTime from, DateTime until)
        {
            From = from;
            Until = until;
            _name = "Lieferzeitraum: " + From.ToString("dd.MM.yy") + " - " + Until.ToString("dd.MM.yy");
        }

        public override string Name => _name;

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            var orderList = new List<BaseOrder>();

            foreach (var item in orderlist)
            {
                // Items that are not Order carry no delivery date and are dropped.
                if (!(item is Order)) continue;

                var order = item as Order;

                if (From <= order.DateOfDelivery && Until >= order.DateOfDelivery)
                {
                    orderList.Add(order);
                }
            }

            return orderList;
        }

        public override bool Filter(BaseOrder item)
        {
            var order = item as Order;
            // Non-Order items count as outside the range, matching their omission from the list
            // overload.
            if (order == null) return true;

            return order.DateOfDelivery < From || order.DateOfDelivery > Until;
        }
    }
}

/*
 * Groups order-management entries under one date and keeps their running total, which AddOrder
 * increases by each added entry's Total. Visibility follows the section header's visible and open
 * flags, and assignments to IsVisible are ignored.
 */
using MisaNor.Core.ViewModels.Orders;
using MvvmCross;
using NodaMoney;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    public class OrderManagementSectionSummary : OrderManagementTemplate, ICloseable, IVisibility
    {
        public Money Total
        {
            get
            {
                return _total;
            }
            set
            {
                _total = value;
                RaisePropertyChanged(() => Total);
            }
        }

        private Money _total;

        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        private DateTime _date;

        public DateTime OrderDate
        {
            get
            {
                return _orderDate;
            }
            set
            {
                _orderDate = value;
                RaisePropertyChanged(() => OrderDate);
            }
        }

        private DateTime _orderDate;

        /// <summary>
        /// Replacing the list through this setter does not recompute Total; only AddOrder keeps the
        /// two in step.
        /// </summary>
        public List<OrderManagementEntry> Orders
        {
            get { return _orders; }
            set
            {
                _orders = value;
                RaisePropertyChanged(() => Orders);
            }
        }

        private List<OrderManagementEntry> _orders;

        public OrderManagementSectionHeader SectionHeader { get; set; }

        public override bool IsVisible
        {
            get
            {
                return SectionHeader != null && SectionHeader.IsVisible && SectionHeader.IsOpen;
            }
            set
            {
            }
        }

        public bool IsOpen { get; set; }

        public bool ShowPrineroRed { get; set; }

        public OrderManagementSectionSummary(DateTime contractDate, OrderManagementSectionHeader header = null)
        {
            // OrderDate is not set here and keeps DateTime's default until assigned.
            Date = contractDate;
            Total = Money.Euro(0);
            Orders = new List<OrderManagementEntry>();
            SectionHeader = header;
        }

        public void AddOrder(OrderManagementEntry entry)
        {
            Orders.Add(entry);
            Total += entry.Total;
        }
    }
}

/*
 * Models a product order stored in the orders table and converted through the IDoc JSON converter.
 * It extends BaseOrder with delivery data, cart lines, a separate shipping address and text
 * allocations. The date setters turn UTC input into local time and, except for ValutaDate, reduce
 * it to the day. Several setters raise OnPropertyChanged so that bound views refresh. The copy
 * constructor passes values through the property setters, so building a copy raises the same
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using Prinonor.Common.ObjectModel;
using NodaMoney;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("orders")]
    [Name("Auftrag")]
    [JsonConverter(typeof(IdocJsonConverter))]
    public class Order : BaseOrder
    {
        private DateTime _dateOfDelivery;
        public DateTime DateOfDelivery
        {
            get => _dateOfDelivery.Date;
            set
            {
                // ToLocalTime is applied only to UTC values, like the other date setters.
                _dateOfDelivery = ((value.Kind == DateTimeKind.Utc) ? value.ToLocalTime() : value).Date;
                OnPropertyChanged(nameof(DateOfDelivery));
            }
        }

        private DateTime _valutaDate;
        public DateTime ValutaDate
        {
            // Unlike the other dates, this one keeps its time of day after the UTC conversion.
            get => _valutaDate;
            set
            {
                _valutaDate = (value.Kind == DateTimeKind.Utc) ? value.ToLocalTime() : value;
                OnPropertyChanged(nameof(ValutaDate));
            }
        }

        private DateTime _targetDate;
        public DateTime TargetDate
        {
            get => _targetDate.Date;
            set
            {
                // The notification is raised before truncation, but listeners still read a plain
                // date because the getter truncates as well.
                _targetDate = (value.Kind == DateTimeKind.Utc) ? value.ToLocalTime() : value;
                OnPropertyChanged(nameof(TargetDate));
                _targetDate = _targetDate.Date;
            }
        }

        public bool CashOnDelivery { get; set; }

        [Ignore]
        public Money DeliveryCosts { get; set; }
        public decimal DeliveryCostsValue
        {
            get => DeliveryCosts.Amount;
            set => DeliveryCosts = Money.Euro(value);
        }

        /// <summary>
        /// The cascade setting lets SQLiteNetExtensions insert, read and delete the cart lines
        /// together with the order.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ShoppingCartItem> ShoppingCartItem { get; set; }

        [ForeignKey(typeof(Address))]
        public int? SeparateShippingAddressId { get; set; }
        private Address _seperateShippingAddress;
        /// <summary>
        /// The setter changes only the object and raises a notification. SeparateShippingAddressId
        /// is a separate property and is not updated here.
        /// </summary>
        [ManyToOne]
        public Address SeparateShippingAddress
        {
            get => _seperateShippingAddress;
            set
            {
                _seperateShippingAddress = value;
                OnPropertyChanged(nameof(SeparateShippingAddress));
            }
        }


        /// <summary>
        /// Left out of data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
        [OneToMany]
        public List<OrderTextAllocation> Texts { get; set; }

        public Order()
        {
        }

        /// <summary>
        /// Copies references, not contents. The new order shares the ShoppingCartItem and Texts
        /// lists with the source, so a change made to a list through one order also shows in the
        /// other.
        /// </summary>
        public Order(Order order)
        {
            CashOnDelivery = order.CashOnDelivery;
            ContractDate = order.ContractDate;
            CreatingUser = order.CreatingUser;
            CreatingUserId = order.CreatingUserId;
            CreationDate = order.CreationDate;
            Customer = order.Customer;
            CustomerId = order.CustomerId;
            DateOfDelivery = order.DateOfDelivery;
            DeliveryCosts = order.DeliveryCosts;
            Description = order.Description;
            Id = order.Id;
            OrderDate = order.OrderDate;
            OrderNumber = order.OrderNumber;
            OrderType = order.OrderType;
            SeparateShippingAddress = order.SeparateShippingAddress;
            SeparateShippingAddressId = order.SeparateShippingAddressId;
            ShoppingCartItem = order.ShoppingCartItem;
            SyncError = order.SyncError;
            SyncStatus = order.SyncStatus;
            TargetDate = order.TargetDate;
            TotalPrice = order.TotalPrice;
            ValutaDate = order.ValutaDate;
            ShoppingCartItem = order.ShoppingCartItem;
            Texts = order.Texts;
            DescriptionKey = order.DescriptionKey;
            Cursor = order.Cursor;
        }
    }
}

/*
 * Holds the stored header of an order: identifiers, dates, price, links to the customer and the
 * creating user, submission number and synchronization state, mapped to SQLite through attributes
 * and to IDoc fields for DocNum and Cursor. The accessors normalize data as it goes in or out.
 * Numeric keys are left-padded to ten characters on read. Incoming UTC dates become local time,
 * and contract and order dates are cut to midnight. The price is stored in a decimal column, and
 * writing that column rebuilds a euro Money value.
 */
using System;
using System.ComponentModel;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using Prinonor.Common.ObjectModel;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    public class BaseOrder : IIdentifiable<string>, ISynchronizable, INotifyPropertyChanged
    {
        [PrimaryKey]
        public string Id
        {
            // The raw value is kept and padded only on read, so "42" comes back as "0000000042".
            // Null stays null, and values of ten or more characters come back unchanged.
            get { return _id != null ? _id.PadLeft(10, '0') : _id; }
            set { _id = value; }
        }
        private string _id;

        public DateTime CreationDate
        {
            get { return _creationDate; }
            // Only UTC values are converted; Local and Unspecified values are stored as given, so
            // callers must set Kind correctly.
            set { _creationDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value; }
        }

        private DateTime _creationDate;
        public DateTime ContractDate
        {
            get { return _contractDate.Date; } 
            set
            {
                _contractDate = value.Kind == DateTimeKind.Utc
                   ? value.ToLocalTime()
                   : value;

                // Truncation runs after the UTC conversion, so a UTC instant late in the day lands
                // on the local calendar date, not the UTC one.
                _contractDate = _contractDate.Date;
            }
        }
        private DateTime _contractDate;

        public DateTime OrderDate
        {
            get { return _orderDate.Date; }
            set
            {
                _orderDate = value.Kind == DateTimeKind.Utc
                    ? value.ToLocalTime()
                    : value;

                _orderDate = _orderDate.Date;
            }
        }
        private DateTime _orderDate;

        public string OrderNumber { get; set; }
        public OrderType OrderType { get; set; }
        public string Description { get; set; }

        [Ignore]
        public Money TotalPrice { get; set; }

        /// <summary>
        /// TotalPrice is ignored by SQLite, so this decimal is the column that carries the price.
        /// Writing it always builds a euro amount, and reading returns only the amount, whatever
        /// currency TotalPrice holds.
        /// </summary>
        public decimal TotalPriceValue
        {
            get { return TotalPrice.Amount; }
            set { TotalPrice = Money.Euro(value); }
        }

        [ForeignKey(typeof(Customer))]
        public string CustomerId { get; set; }
        /// <summary>
        /// CascadeOperation.All makes SQLiteNetExtensions carry its cascading reads, inserts and
        /// deletes of the order through to the customer.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public Customer Customer { get; set; }

        [ForeignKey(typeof(User))]
        public string CreatingUserId { get; set; }
        [ManyToOne]
        public User CreatingUser { get; set; }

        public bool HasSubmissionNumber { get; set; }

        [Indexed]
        public string SubmissionNumber
        {
            // Same read-side padding as Id: "7" reads as "0000000007".
            get { return _submissionNumber != null ? _submissionNumber.PadLeft(10, '0') : _submissionNumber; }
            set { _submissionNumber = value; }
        }
        private string _submissionNumber;

        public string DescriptionKey { get; set; }

        [IdocProperty("IDOC.EDI_DC40.DOCNUM", isKey: false)]
        public string DocNum { get; set; }

        [IdocProperty("cursor", isKey: false)]
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // check and call cannot null it. Any exception a subscriber throws is caught and
            // dropped, so raising the event never fails the caller.
            try
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
            catch
            {
            }
        }
    }
}

/*
 * Stores a bill row for sqlite-net and converts it to JSON through the IDoc converter, carrying
 * sync state through ISynchronizable. Incoming UTC times are converted to local time. The bill
 * date and the delivery date are then cut to the day, while CreationDate keeps its time of day.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Synchronization;
using Prinonor.Common.ObjectModel;
using NodaMoney;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("bills")]
    [Name("Rechnung")]
    [JsonConverter(typeof(IdocJsonConverter))]
    public class Bill : ISynchronizable, IIdentifiable<string>
    {
        [PrimaryKey] 
        public string Id { get; set; }

        private DateTime _dateOfBill;
        public DateTime DateOfBill
        {
            get => _dateOfBill.Date;
            set
            {
                // Conversion runs before truncation, so a UTC time of 23:30 in a zone ahead of UTC
                // becomes the next local day, and that day is what gets kept. Local and
                // unspecified values keep their clock time.
                _dateOfBill = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _dateOfBill = _dateOfBill.Date;
            }
        }

        private DateTime _deliveryDate;
        public DateTime DeliveryDate
        {
            get => _deliveryDate.Date;
            set
            {
                _deliveryDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _deliveryDate = _deliveryDate.Date;
            }
        }
        private DateTime _creationDate;
        public DateTime CreationDate
        {
            get => _creationDate;
            set => _creationDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
        }

        public string CustomerId { get; set; }

        [Ignore]
        public Money TotalAmount { get; set; }
        public decimal TotalAmountValue
        {
            get => TotalAmount.Amount;
            set => TotalAmount = Money.Euro(value);
        }
 
        public string OrderId { get; set; }
        [OneToOne]
        public Order Order { get; set; }

        /// <summary>
        /// Left out of data-contract serialization. The list is filled through the one-to-many
        /// relation.
        /// </summary>
        [IgnoreDataMember]
        [OneToMany]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// DocNum is taken from the IDoc control-record path, and Cursor from the "cursor" field.
        /// </summary>
        [IdocProperty("IDOC.EDI_DC40.DOCNUM")]
        public string DocNum { get; set; }
        [IdocProperty("cursor")]
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }

    }
}

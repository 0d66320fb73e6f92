/*
 * Shared base for customer discount conditions. It holds the condition number used as the SQLite
 * primary key, the customer the condition applies to, a validity period stored as whole local
 * days, and the synchronization state fields. Subclasses supply the obsolete Id, LinkId and Kind.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using SQLite;

namespace MisaNor.Core.Models.CustomerConditions
{
    public abstract class BaseDiscount : IDiscount, ISynchronizable
    {
        private DateTime _validFrom;
        private DateTime _validUntil;
        #region serialized

        [PrimaryKey]
        [IdocProperty("customer_condition_number")]
        public string ConditionNumber { get; set; }

        [Obsolete("Use ConditionNumber instead")]
        public abstract string Id { get; set; }

        public CustomerTreeMemberKind IndividualsKind { get; set; }
        [IdocProperty("customer_number")]
        public string IndividualsId { get; set; }
        [IdocProperty("start_date", false, null, null, "yyyy-MM-ddTHH:mm:ssK", null, null, false, false, false)]
        public DateTime ValidFrom
        {
            get => _validFrom.Date;
            set
            {
                // A UTC value is converted to local time before the time part is dropped, so the
                // stored day is the local calendar day. A UTC time late in the day can therefore
                // land on the next local date, depending on the offset. Non-UTC values are kept as
                // given.
                _validFrom = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _validFrom = _validFrom.Date;
            }
        }
        [IdocProperty("end_date", false, null, null, "yyyy-MM-ddTHH:mm:ssK", null, null, false, false, false)]
        public DateTime ValidUntil
        {
            get => _validUntil.Date;
            set
            {
                _validUntil = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _validUntil = _validUntil.Date;
            }
        }
        #endregion
        public bool Deleted { get; set; }
        public string DocNum { get; set; }
        public string Cursor { get; set; }
        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
        public abstract string LinkId { get; }

        protected BaseDiscount() { }
        /// <summary>
        /// Assigning through the properties applies the same day normalization to constructor
        /// arguments.
        /// </summary>
        protected BaseDiscount(DateTime validFrom, DateTime validUntil)
        {
            ValidFrom = validFrom;
            ValidUntil = validUntil;
        }

        public abstract DiscountKind Kind { get; }
    }
}

/*
 * Abstract base for a price that is valid over a date range. Derived classes add only their table
 * name. Amount is held as Money and is persisted through AmountValue as euro. ValidFrom and
 * ValidUntil are reduced to local calendar days. Id is nullable so that it stays null until SQLite
 * assigns the auto-increment value on insert.
 */
using System;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using NodaMoney;
using SQLite;

namespace MisaNor.Core.Models.Articles
{
    public abstract class PriceDuration : ISynchronizable
    {
        private DateTime _validFrom;
        private DateTime _validUntil;

        protected PriceDuration() { }

        /// <summary>
        /// The constructor assigns through the property setters, so the validity dates are
        /// normalized here as well.
        /// </summary>
        protected PriceDuration(Money amount, DateTime validFrom, DateTime validUntil)
        {
            Amount = amount;
            ValidFrom = validFrom;
            ValidUntil = validUntil;
        }

        public string ConditionNumber { get; set; }
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public string BaseArticleId { get; set; }
        [IgnoreDataMember]
        [Ignore]
        public BaseArticle BaseArticle { get; set; }

        [Ignore]
        public Money Amount { get; set; }

        [IgnoreDataMember]
        public decimal AmountValue
        {
            get => Amount.Amount;
            // Every value read from the database is wrapped as euro, so a non-euro Amount comes
            // back as euro with the same number.
            set => Amount = Money.Euro(value);
        }

        public DateTime ValidFrom
        {
            get => _validFrom.Date;
            set
            {
                _validFrom = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _validFrom = _validFrom.Date;
            }
        }

        public DateTime ValidUntil
        {
            get => _validUntil.Date;
            set
            {
                _validUntil = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _validUntil = _validUntil.Date;
            }
        }

        [IdocProperty("IDOC.EDI_DC40.DOCNUM")]
        public string DocNum { get; set; }

        [IdocProperty("meta.cursor")]
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}

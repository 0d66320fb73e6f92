/*
 * Caches one computed statistic under a string key, together with its Start and End dates, the day
 * it was stored and a dirty flag. Result is kept as a double, and the Money property exposes it as
 * euro. Each date setter converts UTC to local time and drops the time of day.
 */
using System;
using NodaMoney;
using SQLite;

namespace MisaNor.Core.Models.Articles
{
    [Table("sales_statistics_persistence")]
    public class SalesStatisticsPersistence
    {
        public SalesStatisticsPersistence()
        {
        }

        /// <summary>
        /// PersistedAt is set to the current time, which its setter then cuts to today's date.
        /// </summary>
        public SalesStatisticsPersistence(string id, double result, DateTime start, DateTime end)
        {
            Id = id;
            Result = result;
            PersistedAt = DateTime.Now;
            Start = start;
            End = end;
        }

        [PrimaryKey]
        public string Id { get; set; }

        public double Result { get; set; }

        private DateTime _start;

        public DateTime Start
        {
            get => _start.Date;
            set
            {
                _start = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _start = _start.Date;
            }
        }

        private DateTime _end;

        public DateTime End
        {
            get => _end.Date;
            set
            {
                _end = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _end = _end.Date;
            }
        }

        public bool IsDirty { get; set; }

        private DateTime _persistedAt;

        public DateTime PersistedAt
        {
            get => _persistedAt.Date;
            set
            {
                _persistedAt = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _persistedAt = _persistedAt.Date;
            }
        }

        [Ignore]
        public Money Money
        {
            // Values pass through double, so an amount with more digits than a double holds may
            // not read back exactly.
            get => Money.Euro(Result);
            set => Result = (double) value.Amount;
        }
    }
}

/*
 * Gross price validity period stored in table prices_gross. Its fields and date handling all come
 * from PriceDuration.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using NodaMoney;
using SQLite;

namespace MisaNor.Core.Models.Articles
{
    [Table("prices_gross")]
    [Name("Bruttopreis")]
    public class GrossPriceDuration : PriceDuration, ISynchronizable
    {
        public GrossPriceDuration() : base(){ }
        public GrossPriceDuration(Money amount, DateTime validFrom, DateTime validUntil) : base(amount, validFrom, validUntil) { }
    }
}

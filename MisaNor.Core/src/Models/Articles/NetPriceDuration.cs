/*
 * Net price validity period stored in table prices_net. Its fields and date handling all come from
 * PriceDuration.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using NodaMoney;
using SQLite;
using System;

namespace MisaNor.Core.Models.Articles
{
    [Table("prices_net")]
    [Name("Nettopreis")]
    public class NetPriceDuration : PriceDuration, ISynchronizable
    {
        public NetPriceDuration() : base() { }
        public NetPriceDuration(Money amount, DateTime validFrom, DateTime validUntil) : base(amount, validFrom, validUntil) { }
    }
}

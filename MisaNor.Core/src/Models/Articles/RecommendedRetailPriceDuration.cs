/*
 * Recommended retail price validity period stored in table prices_recommended. It inherits all
 * fields and date normalization from PriceDuration.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using NodaMoney;
using SQLite;

namespace MisaNor.Core.Models.Articles
{
    [Table("prices_recommended")]
    [Name("Unverbindliche Kaufempfehlung")]
    public class RecommendedRetailPriceDuration : PriceDuration, ISynchronizable
    {
        public RecommendedRetailPriceDuration() : base() { }
        public RecommendedRetailPriceDuration(Money amount, DateTime validFrom, DateTime validUntil)
            : base(amount, validFrom, validUntil)
        {
        }
    }
}

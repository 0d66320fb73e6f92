/*
 * Defines the common shape of a cart line that is stored with sqlite-net and mapped to IDoc
 * fields. Each subclass supplies LinkId, and the primary key is built from it and ArticleId.
 * Prices are NodaMoney values left out of the table, each paired with a decimal property that the
 * store and the mappers read and write, and that setter always rebuilds the value in euros.
 * SQLiteNetExtensions fills the Article and Order relations through the ArticleId and OrderId
 * foreign keys.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.RestWrapper.Orders;
using Prinonor.Common.ObjectModel;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    public abstract class BaseShoppingCartItem : IIdentifiable<string>
    {
        /// <summary>
        /// Each subclass supplies this, and it forms the first half of Id, so two items with the
        /// same link and the same article get the same primary key.
        /// </summary>
        [Ignore]
        public abstract string LinkId { get; }

        [PrimaryKey]
        public string Id 
        {
            // Example: LinkId "A1" and ArticleId "X9" give "A1_X9". A null part is formatted as
            // empty, which gives "_X9".
            get => string.Format("{0}_{1}",LinkId, ArticleId);
            // Assigned values, such as those written when a row is loaded, are discarded because
            // the key is always recomputed from its parts.
            set { }
        }

        public double AmountFeeBased { get; set; }
        public int AmountFree { get; set; }
        public bool IgnoreConditions { get; set; }
        [Ignore]
        public List<IDiscount> Discounts { get; set; } 
        public decimal? ManualPercentalDiscount { get; set; }
        public decimal? PercentalDiscountAbsolute { get; set; }



        [Ignore]
        public Money NetPrice { get; set; }

        [Annotations.IdocProperty("NETWR")]
        [Ignore]
        [MisaNor.Core.Annotations.IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [MaxLength(18)]
        public decimal NetPriceValue
        {
            get => NetPrice.Amount;
            // The setter always stamps the currency as euro, so a NetPrice set in another currency
            // comes back as euros after passing through this property.
            set => NetPrice = Money.Euro(value);
        }

        [Ignore]
        public Money ManualNetPrice { get; set; }
        public decimal ManualNetPriceValue
        {
            get => ManualNetPrice.Amount;
            set => ManualNetPrice = Money.Euro(value);
        }

        [ForeignKey(typeof(Article))]
        public string ArticleId
        {
            set; 
            get;
        }

        [OneToOne] 
        public Article Article { get; set; }

        /// <summary>
        /// Falls back to AlternativeArticleDescription whenever Article is null, for example when
        /// the relation was not loaded.
        /// </summary>
        [Ignore]
        public string Description => Article != null ? Article.Description : AlternativeArticleDescription;

        [Ignore]
        public Money GrossPrice { get; set; }

        [IdocProperty("PREIS")]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        public decimal GrossPriceValue
        {
            get => GrossPrice.Amount;
            set => GrossPrice = Money.Euro(value);
        }

        /// <summary>
        /// These converter attributes pair PSTYV codes with FreeType members: both null and "TAN"
        /// yield None, and each remaining code yields its own member.
        /// </summary>
        [IdocConverter(FreeType.None)]
        [IdocConverter(null, FreeType.None)]
        [IdocConverter("TAN", FreeType.None)]
        [IdocConverter("ZNRA", FreeType.FreeGood)]
        [IdocConverter("ZMUA", FreeType.Sample)]
        [IdocConverter("ZMUI", FreeType.SampleIntern)]
        [IdocConverter("ZMUZ", FreeType.Contingent)]
        [IdocConverter("ZERA", FreeType.Replacement)]
        [IdocProperty("PSTYV")]
        [IdocIgnoreNull(FreeType.None)]
        public FreeType FreeType { get; set; }



        [ForeignKey(typeof(Order))]
        public string OrderId
        {
            get;
            set;
        }

        /// <summary>
        /// The cascade setting makes the SQLiteNetExtensions WithChildren calls follow this link to
        /// the owning Order as well.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.All)] 
        public Order Order { set; get; }



        public string AlternativeArticleDescription { get; set; }
        public string AlternativeArticleId { get; set; }
        public string ConditionType { get; set; }
    }
}

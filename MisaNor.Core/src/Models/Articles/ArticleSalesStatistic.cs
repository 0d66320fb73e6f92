/*
 * Holds one sales-statistic line as a SQLite row, with IdocProperty attributes naming the source
 * field for each value. It links customer, district, region, customer group, bill, article and the
 * product hierarchy through foreign keys. The primary key is not stored as entered; it is rebuilt
 * from several field values on every read. The product group, subgroup and product keys are built
 * by chaining segment codes. Money values live as euro NodaMoney objects in memory and reach the
 * database through nullable decimal shadow properties. The billing date is reduced to a local
 * calendar day.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using Newtonsoft.Json;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Articles
{
    [Table("article_sales_statistic")]
    [Name("Umsatzstatistiken")]
    [JsonConverter(typeof(IdocJsonConverter))]
    public class ArticleSalesStatistic : ISynchronizable
    {
        private DateTime _billingDate;


        [PrimaryKey]
        public string Id
        {
            // The key joins NetAmountValue, BillId, Number, trimmed ArticleId, DistrictId and
            // CustomerId with underscores, so it changes whenever any of them changes. For
            // example, 12.5, "B1", "3.000", " A7 ", "D", "C" gives "12.5_B1_3.000_A7_D_C". A null
            // value leaves an empty segment. The amount is formatted with the current culture.
            get
            {
                var articleId = ArticleId?.Trim();

                return string.Format("{0}_{1}_{2}_{3}_{4}_{5}", NetAmountValue, BillId, Number, articleId, DistrictId, CustomerId); 
            }
            // The setter discards its input so the ORM or a serializer can assign the column
            // without effect; reads always recompute the key.
            set { }
        }

        [ForeignKey(typeof(Customer))]
        [IdocProperty("M01")]
        [SQLite.MaxLength(30), Indexed]
        public string CustomerId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public Customer Customer { get; set; }

        [ForeignKey(typeof(District))]
        [IdocProperty("M02")]
        [SQLite.MaxLength(30), Indexed]
        public string DistrictId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public District District { get; set; }

        [ForeignKey(typeof(Region))]
        [IdocProperty("M03")]
        [SQLite.MaxLength(30)]
        public string RegionId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public Region Region { get; set; }

        [ForeignKey(typeof(CustomerGroup))]
        [IdocProperty("M05")]
        [SQLite.MaxLength(30)]
        public string CustomerGroupId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public CustomerGroup CustomerGroup { get; set; }

        [ForeignKey(typeof(Bill))]
        [IdocProperty("M07")]
        [SQLite.MaxLength(30), Indexed]
        public string BillId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public Bill Bill { get; set; }

        [ForeignKey(typeof(Article))]
        [IdocProperty("M08")]
        [SQLite.MaxLength(30), Indexed]
        public string ArticleId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public Article Article { get; set; }

        [IdocProperty("E1LIPV0.E1LIPP0.SPTAG")]
        [SQLite.MaxLength(8), Indexed]
        public DateTime BillingDate
        {
            get => _billingDate.Date;
            // A UTC value is converted to local time before the time of day is dropped, so the
            // stored day is the local calendar day. A UTC time shortly before midnight can
            // therefore land on the next local day.
            set
            {
                _billingDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _billingDate = _billingDate.Date;
            }
        }

        [IdocProperty("E1LIPV0.E1LIPP0.KZ01")]
        [SQLite.MaxLength(22), Indexed]
        public string Number { get; set; }

        [Ignore]
        public string OrderedAmount
        {
            // Returns the text of Number before its first dot, so "3.000" gives "3". With no dot,
            // or a dot at position 0, Number is returned as it is. Number must not be null here.
            get
            {
                var indexOf = Number.IndexOf(".", StringComparison.Ordinal);
                if (indexOf > 0) return Number.Substring(0, indexOf);
                return Number;
            }
        }

        [ForeignKey(typeof(ProductSection))]
        [IdocProperty("E1LIPV0.E1LIPP0.KZ02")]
        [SQLite.MaxLength(22)]
        public string ProductSectionId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public ProductSection ProductSection { get; set; }

        [Ignore]
        public Money? NetAmount { get; set; }

        [IgnoreDataMember]
        [IdocProperty("E1LIPV0.E1LIPP0.KZ03")]
        [SQLite.MaxLength(22), Indexed]
        public decimal? NetAmountValue
        {
            // This is the persisted shadow of NetAmount. A null value maps to a null Money, and
            // any value read back is wrapped as euro.
            get => NetAmount.HasValue ? NetAmount.Value.Amount : (decimal?) null;
            set => NetAmount = value.HasValue ? Money.Euro(value.Value) : (Money?) null;
        }

        [Ignore]
        public Money? Amount { get; set; }

        [IgnoreDataMember]
        [IdocProperty("E1LIPV0.E1LIPP0.KZ04")]
        [SQLite.MaxLength(22)]
        public decimal? AmountValue
        {
            get => Amount.HasValue ? Amount.Value.Amount : (decimal?) null;
            set => Amount = value.HasValue ? Money.Euro(value.Value) : (Money?) null;
        }

        [IdocProperty("E1LIPV0.E1LIPP0.KZ05")]
        [SQLite.MaxLength(22)]
        public string ProductGroupIdFromMw { get; set; }

        [ForeignKey(typeof(ProductGroup))]
        public string ProductGroupId
        {
            // Null parts concatenate as empty. For section "01" and group code "02" the key is
            // "0102"; the subgroup and product keys below extend this chain.
            get => ProductSectionId + ProductGroupIdFromMw;
            set { }
        }

        [IgnoreDataMember]
        [ManyToOne]
        public ProductGroup ProductGroup { get; set; }

        [IdocProperty("E1LIPV0.E1LIPP0.KZ06")]
        [SQLite.MaxLength(22)]
        public string ProductSubGroupIdFromMw { get; set; }

        [ForeignKey(typeof(ProductSubGroup))]
        public string ProductSubGroupId
        {
            // Continuing the example, subgroup code "03" gives "010203", and product code "04"
            // then gives ProductId "01020304".
            get => ProductGroupId + ProductSubGroupIdFromMw;
            set { }
        }

        [IgnoreDataMember]
        [ManyToOne]
        public ProductSubGroup ProductSubGroup { get; set; }

        [IdocProperty("E1LIPV0.E1LIPP0.KZ07")]
        [SQLite.MaxLength(22)]
        public string ProductIdFromMw { get; set; }

        [ForeignKey(typeof(Product))]
        public string ProductId
        {
            get => ProductSubGroupId + ProductIdFromMw;
            set { }
        }

        [IgnoreDataMember]
        [ManyToOne]
        public Product Product { get; set; }

        [IdocProperty("E1LIPV0.E1LIPP0.KZ08")]
        [SQLite.MaxLength(22)]
        public decimal GrossDiscount { get; set; }

        [IdocProperty("E1LIPV0.E1LIPP0.KZ09")]
        [SQLite.MaxLength(22)]
        public string GrossReduction { get; set; }

        [Ignore]
        public string DisplayGrossReductionAsMoney
        {
            get
            {
                // All whitespace is removed and every minus sign is dropped. A single leading
                // minus is added back if any was found, so "12.34 -" becomes "-12.34 €".
                // GrossReduction must not be null.
                var grossReduction = Regex.Replace(GrossReduction, @"\s+", "");
                var indexOf = grossReduction.IndexOf('-');
                if (indexOf >= 0)
                {
                    grossReduction = grossReduction.Replace("-", string.Empty);
                }

                if (indexOf >= 0)
                {
                    return $"-{grossReduction} €";
                }

                return $"{grossReduction} €";
            }
        }

        public string Cursor { get; set; }
        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }

        public string DocNum { get; set; }
    }
}

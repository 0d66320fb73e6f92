/*
 * Maps a product, the lowest level of the product hierarchy, to the products table and to JSON.
 * Its Id is a digit locator checked through ProductLocator. Its subgroup key is taken from the
 * Id's leading digits and not stored separately.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Tree;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Products
{
    [Table("products")]
    public class Product : IProductTreeMember
    {
        private string _id;

        public Product()
        {
        }

        public Product(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [PrimaryKey]
        [MaxLength(ProductLocator.ProductLocatorLength)]
        public string Id
        {
            get { return _id; }
            // Setting an Id that has a non-digit character or fewer than nine characters is
            // rejected before the value is kept.
            set
            {
                ProductLocator.RequiresLocator(value, ProductTreeMemberKind.Product);
                _id = value;
            }
        }

        [JsonProperty("description")]
        public string Name { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [ForeignKey(typeof(ProductSubGroup))]
        public string SubGroupId
        {
            // The subgroup key is the first six digits of the Id, so "123456789" gives "123456".
            // The empty setter means writes from the ORM or the serializer have no effect.
            get { return ProductLocator.Extract(_id, ProductTreeMemberKind.SubGroup); }
            set
            {
            }
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        [ManyToOne]
        public ProductSubGroup SubGroup { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [OneToMany]
        public List<Article> Articles { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [OneToMany]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        [Ignore]
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}

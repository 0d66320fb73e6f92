/*
 * Maps a product subgroup to the product_subgroups table and to JSON, where its products arrive
 * nested under "products". Its Id must be a digit locator of at least six characters. Its group
 * key is taken from the Id's first four digits.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Tree;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Products
{
    [Table("product_subgroups")]
    public class ProductSubGroup : IProductTreeMember
    {
        private string _id;

        public ProductSubGroup()
        {
        }

        public ProductSubGroup(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [PrimaryKey]
        [MaxLength(ProductLocator.SubGroupLocatorLength)]
        public string Id
        {
            get { return _id; }
            set
            {
                // Values with a non-digit character or fewer than six characters are rejected
                // before the value is kept.
                ProductLocator.RequiresLocator(value, ProductTreeMemberKind.SubGroup);
                _id = value;
            }
        }

        [JsonProperty("description")]
        public string Name { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [ForeignKey(typeof(ProductGroup))]
        public string GroupId
        {
            // Id "123456" gives group "1234". The empty setter drops written values, and reading
            // before Id is set passes null to the locator check.
            get { return ProductLocator.Extract(_id, ProductTreeMemberKind.Group); }
            set
            {
            }
        }

        [IgnoreDataMember]
        [ManyToOne]
        public ProductGroup Group { get; set; }

        [OneToMany]
        [JsonProperty("products")]
        public List<Product> Products { get; set; }

        [IgnoreDataMember]
        [OneToMany]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        [Ignore]
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}

/*
 * Maps a product group, the level between section and subgroup, to the product_groups table and to
 * JSON, where its subgroups arrive nested under "subgroups". Its Id must be a digit locator of at
 * least four characters. Its section key is taken from the Id's first two digits.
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
    [Table("product_groups")]
    public class ProductGroup : IProductTreeMember
    {
        private string _id;

        public ProductGroup()
        {
        }

        public ProductGroup(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [PrimaryKey]
        [MaxLength(ProductLocator.GroupLocatorLength)]
        public string Id
        {
            get { return _id; }
            set
            {
                // Values with a non-digit character or fewer than four characters are rejected
                // before the value is kept.
                ProductLocator.RequiresLocator(value, ProductTreeMemberKind.Group);
                _id = value;
            }
        }

        [JsonProperty("description")]
        public string Name { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [ForeignKey(typeof(ProductSection))]
        public string SectionId
        {
            // Derived from the Id, not stored on its own: Id "1234" gives section "12". Values
            // written to it are dropped.
            get { return ProductLocator.Extract(_id, ProductTreeMemberKind.Section); }
            set
            {
            }
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        [ManyToOne]
        public ProductSection Section { get; set; }

        [OneToMany]
        [JsonProperty("subgroups")]
        public List<ProductSubGroup> ProductSubGroups { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [OneToMany]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        [Ignore]
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}

/*
 * Maps a product section, the top level of the product hierarchy, to the product_sections table
 * and to JSON, with its groups nested under "groups" and with synchronization fields. Unlike the
 * lower levels, its Id itself is read from the JSON "code" field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tree;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Products
{
    [Table("product_sections")]
    public class ProductSection : IProductTreeMember, ISynchronizable
    {
        private string _id;
        public ProductSection()
        {
        }

        public ProductSection(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [PrimaryKey]
        [MaxLength(ProductLocator.SectionLocatorLength)]
        [JsonProperty("code")]
        public string Id
        {
            get { return _id; }
            set {
                // The setter rejects values with a non-digit or fewer than two characters, so a
                // malformed "code" in incoming JSON fails during deserialization.
                ProductLocator.RequiresLocator(value, ProductTreeMemberKind.Section);
                _id = value;
            }
        }

        [JsonProperty("description")]
        public string Name { get; set; }

        [OneToMany]
        [JsonProperty("groups")]
        public List<ProductGroup> ProductGroups { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [OneToMany]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        public string DocNum { get; set; }
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}

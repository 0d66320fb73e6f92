/*
 * Maps an article to the articles table and adds its relations: users linked many-to-many through
 * ArticleUserAllocation, and sales statistics linked one-to-many.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Users;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Articles
{
    [Table("articles"), Name("Artikel")]
    [JsonConverter(typeof(IdocJsonConverter))]
    public class Article : BaseArticle
    {
        /// <summary>
        /// Inserting or deleting an article with cascade also inserts or deletes its user links.
        /// </summary>
        [ManyToMany(typeof(ArticleUserAllocation), CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<User> Users { get; set; }

        [IgnoreDataMember]
        [OneToMany]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        public Article()
        {
            Users = new List<User>();
        }
    }
}

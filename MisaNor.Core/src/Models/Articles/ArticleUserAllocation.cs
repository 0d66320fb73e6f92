/*
 * Links an article to a user in table article_user_allocation under an auto-increment key. The
 * constructor fills ArticleId from the article's Id and UserId from the user's DistrictId.
 */
using MisaNor.Core.Models.Users;
using Prinonor.Common.ObjectModel;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Articles
{
    [Table("article_user_allocation")]
    public class ArticleUserAllocation : IIdentifiable<int?>
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        [ForeignKey(typeof(Article))]
        public string ArticleId { get; set; }

        [ForeignKey(typeof(User))]
        public string UserId { get; set; }

        public ArticleUserAllocation(Article article, User user)
        {
            ArticleId = article.Id;
            UserId = user.DistrictId;
        }

        /// <summary>
        /// The parameterless constructor lets sqlite-net create rows when it reads them.
        /// </summary>
        public ArticleUserAllocation() { }
    }
}

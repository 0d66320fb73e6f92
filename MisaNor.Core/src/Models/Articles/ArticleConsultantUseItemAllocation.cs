/*
 * Join row that links an article id to a single consultant-use item id in the
 * article_consultantuse_allocation table.
 */
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Orders;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Articles
{
    [Table("article_consultantuse_allocation")]
    public class ArticleConsultantUseItemAllocation
    {
        [ForeignKey(typeof(Seminar))]
        public string ArticleId { get; set; }

        [ForeignKey(typeof(SingleConsultantUseItem))]
        public int? SingleConsultantUseItemId { get; set; }

        /// <summary>
        /// Copies only the two ids. A null article or item throws, and an item whose Id is null
        /// gives a null link.
        /// </summary>
        public ArticleConsultantUseItemAllocation(Seminar article, SingleConsultantUseItem scui)
        {
            ArticleId = article.Id;
            SingleConsultantUseItemId = scui.Id;
        }
        public ArticleConsultantUseItemAllocation() { }
    }
}

/*
 * Describes one media file stored for an article, with its URL, size, MIME type and kind, plus the
 * sync fields of ISynchronizable.
 */
using MisaNor.Core.Models.Synchronization;
using SQLite;
using SQLiteNetExtensions.Attributes;
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Articles
{
    [Table("article_media"), Name("Artikel Bilder")]
    public class ArticleMedia : ISynchronizable
    {
        /// <summary>
        /// There is no AutoIncrement, so this string key must be set before insert.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        public string Url { get; set; }
        [ForeignKey(typeof(Article))]
        public string ArticleId { get; set; }
        /// <summary>
        /// Resolved through ArticleId when the row is loaded with its relations.
        /// </summary>
        [ManyToOne]
        public Article Article { get; set; }
        public int FileSize { get; set; }
        public string MimeType { get; set; }
        public ArticleMediaType MediaType { get; set; }
        public string DocNum { get; set; }
        public string Cursor { get; set; }
        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}

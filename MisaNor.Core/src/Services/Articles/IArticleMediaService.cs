/*
 * Declares a service for article media. It looks up the media of an article and queues media for
 * download or deletion. It also downloads missing media, deletes unreferenced media and checks for
 * media that do not exist. Synchronization service arguments are optional throughout.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Synchronization;

namespace MisaNor.Core.Services.Articles
{
    public interface IArticleMediaService
    {
        Task<List<ArticleMedia>> GetArticleMediaeForArticle(string articleId);
        Task<bool> DownloadMissingMediae(ISynchronizationService synchronizationService = null);

        Task DeleteUnreferencedMedia(ISynchronizationService synchronizationService = null);

        void Clear();

        void AddToDownloadMedia(ArticleMedia media);

        void AddToDeleteMedia(ArticleMedia media);
        /// <summary>
        /// This overload limits the check to one ArticleMediaType, and download decides whether
        /// missing media found are also downloaded.
        /// </summary>
        Task CheckNonExistingMedia(ArticleMediaType type, bool download = false, ISynchronizationService synchronizationService = null);
        Task CheckNonExistingMedia(ISynchronizationService synchronizationService = null);

        Task<bool> CheckMissingMediaForArticle(Article article);
        Task<bool> CheckMissingMedia(List<ArticleMedia> media);
    }
}

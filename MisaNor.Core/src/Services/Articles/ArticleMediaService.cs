/*
 * Keeps two in-memory queues of article media, one of files to download and one of files to
 * delete, which callers fill through the Add methods and the download and delete passes drain.
 * Subclasses supply the file storage and the checks that decide what is missing. Progress goes to
 * an optional synchronization service. The download pass removes from the delete queue every entry
 * whose Url is also queued for download, so running it before DeleteUnreferencedMedia keeps those
 * files.
 */
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Net.Http;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Articles
{
    public abstract class ArticleMediaService : DatabaseAware, IArticleMediaService
    {
        /// <summary>
        /// Filled only through AddToDownloadMedia, which rejects duplicate Ids. It is emptied after
        /// a completed download pass or by Clear, and is left intact when a pass returns false.
        /// </summary>
        private readonly List<ArticleMedia> _toDownloadMediae;
        private readonly List<ArticleMedia> _toDeleteMediae;
        private readonly INetworkConnection _networkConnection;

        protected ArticleMediaService(IDatabaseProvider connectionProvider, INetworkConnection networkConnection)
            : base(connectionProvider)
        {
            _networkConnection = networkConnection;
            _toDownloadMediae = new List<ArticleMedia>();
            _toDeleteMediae = new List<ArticleMedia>();
        }

        public abstract Task SaveFile(ArticleMedia media, Stream fileStream);

        public abstract Task DeleteFile(ArticleMedia media);

        public abstract Task CheckNonExistingMedia(ArticleMediaType type, bool download = false,
            ISynchronizationService synchronizationService = null);

        public abstract Task<bool> CheckMissingMediaForArticle(Article article);

        public abstract Task<bool> CheckMissingMedia(List<ArticleMedia> media);

        public async Task<List<ArticleMedia>> GetArticleMediaeForArticle(string articleId)
        {
            // Reads the media rows whose ArticleId matches, using the connection from
            // DatabaseAware.
            return await MainConnection.GetTable<ArticleMedia>(media => media.ArticleId == articleId);
        }

        public async Task CheckNonExistingMedia(ISynchronizationService synchronizationService = null)
        {
            // Both checks pass download as false, so they can only queue media; the download
            // happens in one pass after both have run.
            await CheckNonExistingMedia(ArticleMediaType.LargeImage, false, synchronizationService);
            await CheckNonExistingMedia(ArticleMediaType.SmallImage, false, synchronizationService);
            await DownloadMissingMediae(synchronizationService);
        }

        public async Task<bool> DownloadMissingMediae(ISynchronizationService synchronizationService = null)
        {
            // An empty queue returns true at once, with no progress notification and no pruning of
            // the delete queue.
            if (_toDownloadMediae == null || !_toDownloadMediae.Any())
            {
                return true;
            }
            // Sends an initial 0-of-1 notification before the queue size is known to the progress
            // display.
            synchronizationService?.SendProgressNotification<ArticleMedia>(new SynchronizationEventArgs("Download",0,1, severity: Severity.Critical));

            int step = 0;
            // Don't delete media which will be downloaded
            for (int i = _toDeleteMediae.Count - 1; i >= 0; i--)
            {
                int index;
                var deleteMedia = _toDeleteMediae[i];
                if ((index = _toDownloadMediae.FindIndex((media => media.Url.Equals(deleteMedia.Url)))) >= 0)
                {
                    // Iterating backwards means RemoveAt never shifts entries not yet visited.
                    // Matching here is by Url, while the Add methods match by Id.
                    _toDeleteMediae.RemoveAt(i);
                }    
            }
            // Both a network and Wi-Fi are required. Returning false keeps the download queue, but
            // the delete queue has already been pruned.
            if (!_networkConnection.IsConnectedToNetwork() || !_networkConnection.IsConnectedViaWifi())
            {
                Logger.Warning($"Connected to Network={_networkConnection.IsConnectedToNetwork()}; ConnectedViaWifi={_networkConnection.IsConnectedViaWifi()}");
                return false;
            }
            // With three queued media, the progress notifications read 1/3, 2/3 and 3/3.
            var maxSteps = _toDownloadMediae.Count;
            foreach (var downloadMedia in _toDownloadMediae)
            {
                try
                {
                    synchronizationService?.SendProgressNotification<ArticleMedia>(new SynchronizationEventArgs("Download",++step,maxSteps, severity: Severity.Critical));
                    var url = new Uri(downloadMedia.Url);
                    // A connection lost mid-loop returns false without clearing the queue, so
                    // items already saved are downloaded again on the next call.
                    if (!_networkConnection.IsConnectedToNetwork())
                    {
                        return false;
                    }
                    var client = HttpClientProvider.DefaultProvider.Client;
                    // The response stream goes straight to the subclass's SaveFile, which does the
                    // writing.
                    var response = await client.GetStreamAsync(url);
                    await SaveFile(downloadMedia, response);
                }
                catch(Exception e)
                {
                    // A failed item is logged and skipped. The Clear after the loop still drops
                    // it, so it is not retried unless it is queued again.
                    Logger.Error(e.Message);
                    Logger.Error(e.StackTrace);
                }
            }

            // Clear Download List
            _toDownloadMediae.Clear();
            return true;

        }

        public async Task DeleteUnreferencedMedia(ISynchronizationService synchronizationService = null)
        {
            // Each deletion failure is logged and skipped, and the queue is cleared afterwards
            // either way.
            var maxSteps = _toDeleteMediae.Count;
            var step = 0;
            foreach (var deleteMedia in _toDeleteMediae)
            {

                try

                {
                    synchronizationService?.SendProgressNotification<ArticleMedia>(new SynchronizationEventArgs("Löschung",++step,maxSteps, severity: Severity.Critical));
                    await DeleteFile(deleteMedia);
                }
                catch(Exception e)
                {
                    Logger.Error(e.Message);
                    Logger.Error(e.StackTrace);
                }
            }
            _toDeleteMediae.Clear();
        }

        public void Clear()
        {
            // Drops both queues without touching any files already stored.
            _toDownloadMediae.Clear();
            _toDeleteMediae.Clear();
        }

        public void AddToDownloadMedia(ArticleMedia media)
        {
            // A duplicate Id is logged and ignored, so the first instance added is the one kept.
            if (_toDownloadMediae.Exists(item => item.Id == media.Id))
            {
                Logger.Info($"Media {media.Id} is already in list");
                return;
            }
            _toDownloadMediae.Add(media);
        }

        public void AddToDeleteMedia(ArticleMedia media)
        {
            if (_toDeleteMediae.Exists(item => item.Id == media.Id))
            {
                Logger.Info($"Media {media.Id} is already in list");
                return;
            }
            _toDeleteMediae.Add(media);
        }
    }
}

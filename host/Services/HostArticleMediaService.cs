// The platform's stand-in for 007 StoreArticleMediaService: media files under <data>/Resources/<type folder> with
// System.IO instead of the app's local folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using CoreStringBuilder = MisaNor.Core.Utils.StringBuilder;

namespace MisaNor.Host.Services
{
    /// <summary>
    /// Article media files live on disk under the data folder, one subfolder per media type, and
    /// are named from the cleaned URL plus an extension chosen by type. The database connection,
    /// the download queue (AddToDownloadMedia, Clear, DownloadMissingMediae) and logging are
    /// inherited. Both presence checks compare the database rows with the files on disk and queue
    /// each row whose file is absent.
    /// </summary>
    public class HostArticleMediaService : ArticleMediaService
    {
        /// <summary>
        /// This is the root under which the Resources tree is built. It is combined with the other
        /// path parts as given.
        /// </summary>
        private readonly string _dataFolder;

        public HostArticleMediaService(string dataFolder, IDatabaseProvider connectionProvider, INetworkConnection networkConnection) : base(connectionProvider, networkConnection)
        {
            _dataFolder = dataFolder;
        }

        public override async Task SaveFile(ArticleMedia media, Stream fileStream)
        {
            // GetFilePath gives null for a null media or an unknown media type, and the method
            // then returns before touching the stream.
            var path = GetFilePath(media);
            if (path == null)
            {
                return;
            }

            // The using takes over the caller's stream, so it is disposed after copying.
            // File.Create truncates any file already at the path, so saving again overwrites it.
            using (fileStream)
            using (var file = File.Create(path))
            {
                await fileStream.CopyToAsync(file);
            }
        }

        public override Task DeleteFile(ArticleMedia media)
        {
            // Deleting a file that was never stored does nothing.
            var path = GetFilePath(media);
            if (path != null && File.Exists(path))
            {
                File.Delete(path);
            }

            return Task.CompletedTask;
        }

        public override async Task CheckNonExistingMedia(ArticleMediaType type, bool download = false, ISynchronizationService synchronizationService = null)
        {
            // Clear is called only when this call will also download. A check alone adds its finds
            // to whatever earlier calls queued.
            if (download)
            {
                Clear();
            }

            // Both sides are cast to int, so the enum values are compared by number.
            var media = await MainConnection.GetTable<ArticleMedia>(item => (int) item.MediaType == (int) type);

            var folder = GetFolder(type);
            // GetFolder creates the folder, so GetFiles finds an empty folder on a first run
            // rather than a missing one. An unknown type gives an empty set, so every row of that
            // type is queued.
            var files = folder == null ? new HashSet<string>() : Directory.GetFiles(folder).Select(Path.GetFileName).ToHashSet();

            int missing = 0;
            foreach (var storageMedia in media)
            {
                // Only the file name is compared, so a file of any size counts as present. For
                // example, the folder holds "abc.jpg" and a SmallImage row whose cleaned URL is
                // "abc" matches it, while a row cleaned to "def" is queued.
                if (!files.Contains(GetFilename(storageMedia)))
                {
                    AddToDownloadMedia(storageMedia);
                    missing++;
                }
            }

            Logger.Info($"found {missing} missing media files of type {type}");
            if (download)
            {
                // The synchronization service is passed on as given, and that may be its default
                // null.
                await DownloadMissingMediae(synchronizationService);
            }
        }

        public override async Task<bool> CheckMissingMediaForArticle(Article article)
        {
            var media = await MainConnection.GetTable<ArticleMedia>(item => item.ArticleId == article.Id);
            return await CheckMissingMedia(media);
        }

        public override async Task<bool> CheckMissingMedia(List<ArticleMedia> media)
        {
            // Clear runs before each check. Then every listed media whose path is null or whose
            // file is absent is queued.
            Clear();

            int missing = 0;
            foreach (var item in media)
            {
                var path = GetFilePath(item);
                if (path == null || !File.Exists(path))
                {
                    AddToDownloadMedia(item);
                    missing++;
                }
            }

            // With nothing missing, which includes an empty list, no download is tried and true is
            // returned.
            if (missing > 0)
            {
                Logger.Info($"found {missing} missing media files for article {media.FirstOrDefault()?.ArticleId}");

                // The result of the download becomes the result of the check.
                return await DownloadMissingMediae();
            }
            return true;
        }

        /// <summary>
        /// Creates Resources and the type subfolder when missing. Both image sizes share the images
        /// folder (the UWP code names them Image and Imagegallery). Unknown types give null.
        /// </summary>
        private string GetFolder(ArticleMediaType type)
        {
            string foldername;
            switch (type)
            {
                case ArticleMediaType.SmallImage:
                case ArticleMediaType.LargeImage:
                    foldername = GlobalConstants.ResourcesImagesFolderName;
                    break;
                case ArticleMediaType.Video:
                    foldername = GlobalConstants.ResourcesVideosFolderName;
                    break;
                case ArticleMediaType.Pdf:
                    foldername = GlobalConstants.ResourcesPdfsFolderName;
                    break;
                default:
                    // Returning null here makes GetFilePath return null as well, so saving and
                    // deleting then do nothing for this type.
                    Logger.Warning($"unkown type {type}");
                    return null;
            }

            var folder = Path.Combine(_dataFolder, GlobalConstants.ResourcesFolderName, foldername);
            // CreateDirectory also makes the Resources folder and does nothing when the folder
            // exists. Because of this, every lookup, even one made to delete a file, leaves the
            // folder in place.
            Directory.CreateDirectory(folder);
            return folder;
        }

        private string GetFilePath(ArticleMedia request)
        {
            var folder = request == null ? null : GetFolder(request.MediaType);
            return folder == null ? null : Path.Combine(folder, GetFilename(request));
        }

        /// <summary>
        /// The extension follows the media type, not the URL.
        /// </summary>
        private string GetFilename(ArticleMedia request)
        {
            // The same URL gives the same base name for every type, and only the extension set
            // below tells the types apart.
            var filename = CoreStringBuilder.CleanUrlFromSpecialCharacters(request.Url);

            switch (request.MediaType)
            {
                case ArticleMediaType.SmallImage:
                case ArticleMediaType.LargeImage:
                    return $"{filename}.jpg";
                case ArticleMediaType.Pdf:
                    return $"{filename}.pdf";
                case ArticleMediaType.Video:
                    return $"{filename}.mp4";
                default:
                    return filename;
            }
        }
    }
}

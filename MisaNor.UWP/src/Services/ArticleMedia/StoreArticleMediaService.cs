/*
 * Keeps article media files (images, videos, PDFs) in the app's local folder under a resources
 * folder. Images share one subfolder, while videos and PDFs each have their own. It also finds
 * which stored media records have no file on disk. Saving and deleting reach a file through
 * GetFile, which gets the folder from GetFolder and the name from GetFilename. The check methods
 * load media records, compare them with the files on disk, and queue each missing one with
 * AddToDownloadMedia. They then hand the queue to the base class's DownloadMissingMediae.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using MisaNor.Core.Services.Articles;
using Prinonor.Common.Sqlite;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using MisaNor.Core;
using WinRTXamlToolkit.IO.Extensions;
using Windows.Storage;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Extensions;
using MisaNor.UWP.Extensions;
using Prinonor.Common.Debugging;
using MisaNor.Core.Utils;
using Windows.Storage.Streams;
using MvvmCross;
using MisaNor.Core.Services.Synchronization;
using Microsoft.Extensions.Logging;

namespace MisaNor.UWP.Services.ArticleMedia
{
    using ArticleMedia = MisaNor.Core.Models.Articles.ArticleMedia;

    public class StoreArticleMediaService : ArticleMediaService
    {
        public StoreArticleMediaService(IDatabaseProvider connectionProvider, INetworkConnection networkConnection) : base(connectionProvider, networkConnection)
        {
        }

        public override async Task SaveFile(ArticleMedia media, Stream fileStream)
        {
            // With the default create flag this returns the existing file or a new empty one, so
            // the write below replaces any earlier content.
            StorageFile file = await GetFile(media);

            // Length is read next, so a stream that cannot seek is first copied into memory.
            fileStream = EnsureSeekableStream(fileStream);

            long length = fileStream.Length;

            // Disposes whichever stream is now held, either the caller's stream or the memory copy
            // made above.
            using (fileStream)
            {
                var buffer = await fileStream.ReadFullyAsync(length);

                await FileIO.WriteBytesAsync(file, buffer);
            }
        }

        /// <summary>
        /// Returns a seekable stream as is; otherwise copies all of its content into a
        /// MemoryStream, disposes the original, and returns the copy.
        /// </summary>
        private Stream EnsureSeekableStream(Stream stream)
        {
            if (stream.CanSeek)
            {
                return stream;
            }

            var ms = new MemoryStream();
            stream.CopyTo(ms);

            stream.Dispose();

            // After CopyTo the position is at the end, so without this rewind the caller would
            // read no bytes.
            ms.Seek(0, SeekOrigin.Begin);

            return ms;
        }

        public override async Task DeleteFile(ArticleMedia media)
        {
            // create is false, so deleting media that has no file neither creates one nor fails;
            // null means there is nothing to delete.
            var file = await GetFile(media, false);
            if (file != null)
            {
                await file.DeleteAsync();
            }
        }

        public override async Task CheckNonExistingMedia(ArticleMediaType type, bool download = false, ISynchronizationService synchronizationService = null)
        {
            // Clear is called only when this call will also download, before queueing new items.
            if (download)
            {
                Clear();
            }

            var media = await MainConnection.GetTable<ArticleMedia>(item => (int) item.MediaType == (int) type);

            // Lists the type's folder once and matches names in memory instead of asking the
            // folder for every record.
            var files = await GetAllFilesOfMedia(type);

            int missing = 0;
            foreach (var storageMedia in media)
            {
                var mediaFilename = GetFilename(storageMedia);

                // For example, a small image whose cleaned URL gives "abc" is found only if the
                // folder holds "abc.jpg".
                var file = files.FirstOrDefault(item => item.Name == mediaFilename);

                if (file == null)
                {
                    AddToDownloadMedia(storageMedia);
                    missing++;
                }
            }

            Logger.Info($"found {missing} missing media files of type {type}");
            if (download)
            {
                // Passes on the given synchronization service, which may be null.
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
            // Clear is called before the loop, unlike CheckNonExistingMedia, where it runs only
            // when downloading.
            Clear();

            int missing = 0;
            foreach (var item in media)
            {
                // Each FileExists call resolves the folder again, so the resources folder is
                // checked once per item.
                if (!await FileExists(item))
                {
                    AddToDownloadMedia(item);
                    missing++;
                }
            }

            if (missing > 0)
            {
                // The article id comes from the first item; an empty list never reaches this line
                // because missing stays 0.
                Logger.Info($"found {missing} missing media files for article {media.FirstOrDefault()?.ArticleId}");

                // The result reflects the download; when nothing is missing the method returns
                // true without downloading.
                return await DownloadMissingMediae();
            }
            return true;
        }

        /// <summary>
        /// Gets or creates the resources folder, then gets or creates the subfolder for the type.
        /// For an unhandled type it logs a warning and returns null without creating a subfolder;
        /// callers treat null as having no files.
        /// </summary>
        private async Task<StorageFolder> GetFolder(ArticleMediaType type)
        {
            var folder = ApplicationData.Current.LocalFolder;

            StorageFolder resourceFolder;
            if (await folder.ContainsFolderAsync(GlobalConstants.ResourcesFolderName))
            {
                resourceFolder = await folder.GetFolderAsync(GlobalConstants.ResourcesFolderName);
            }
            else
            {
                resourceFolder = await folder.CreateFolderAsync(GlobalConstants.ResourcesFolderName);
            }

            StorageFolder typeFolder = null;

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
                    Logger.Warning($"unkown type {type}");
                    foldername = null;
                    break;
            }

            if (foldername == null)
            {
                return typeFolder;
            }

            if (await resourceFolder.ContainsFolderAsync(foldername))
            {
                typeFolder = await resourceFolder.GetFolderAsync(foldername);
            }
            else
            {
                typeFolder = await resourceFolder.CreateFolderAsync(foldername);
            }

            return typeFolder;
        }

        private async Task<IReadOnlyList<StorageFile>> GetAllFilesOfMedia(ArticleMediaType type)
        {
            var folder = await GetFolder(type);

            IReadOnlyList<StorageFile> files;
            if (folder == null)
            {
                // With no folder every record of this type counts as missing in
                // CheckNonExistingMedia.
                files = new List<StorageFile>();
            }
            else
            {
                files = await folder.GetFilesAsync();
            }

            return files;
        }

        private async Task<bool> FileExists(ArticleMedia request)
        {
            bool exists = false;
            var folder = await GetFolder(request.MediaType);
            var filename = GetFilename(request);

            if (folder != null)
            {
                exists = await folder.ContainsFileAsync(filename);
            }

            return exists;
        }

        private async Task<StorageFile> GetFile(ArticleMedia request, bool create = true)
        {
            if (request == null)
            {
                return null;
            }

            var folder = await GetFolder(request.MediaType);

            var filename = GetFilename(request);

            if (folder != null)
            {
                if (await folder.ContainsFileAsync(filename))
                {
                    return await folder.GetFileAsync(filename);
                }
                if (create)
                {
                    // Reached only when the file was not found, so ReplaceExisting applies only if
                    // one appears between the check and this call.
                    return await folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);
                }
                return null;
            }

            return null;
        }

        /// <summary>
        /// Builds the name from the cleaned URL plus an extension by type: .jpg for both image
        /// sizes, .pdf and .mp4; other types get no extension. Small and large images with the same
        /// URL therefore map to the same file.
        /// </summary>
        private string GetFilename(ArticleMedia request)
        {
            var filename = StringBuilder.CleanUrlFromSpecialCharacters(request.Url);

            if (request.MediaType == ArticleMediaType.SmallImage || request.MediaType == ArticleMediaType.LargeImage)
            {
                return $"{filename}.jpg";
            }
            else if (request.MediaType == ArticleMediaType.Pdf)
            {
                return $"{filename}.pdf";
            }
            else if (request.MediaType == ArticleMediaType.Video)
            {
                return $"{filename}.mp4";
            }

            return filename;
        }
    }
}

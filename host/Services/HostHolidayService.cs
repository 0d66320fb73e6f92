// The platform's stand-in for 007 StoreHolidayService: holiday request PDFs under
// <data>/Urlaubsanträge/<district>/<user>_<id>.pdf with System.IO instead of the app's local folder; the same
// upload to the backend. The UWP code's SynchronizationStatus.Synchronized is the snapshot's Ok.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using static MisaNor.Core.GlobalConstants;

namespace MisaNor.Host.Services
{
    /// <summary>
    /// Holiday request PDFs are kept per district of the current user, so every path needs
    /// UserService.CurrentUser to be set. GetFile is the common lookup: with create it makes the
    /// folders and an empty file, and without create it only reports an existing file. Uploads and
    /// downloads use the request's ExternalId in the backend path, and the result of each upload is
    /// saved on the request.
    /// </summary>
    public class HostHolidayService : HolidayService
    {
        private readonly string _dataFolder;

        /// <summary>
        /// This semaphore lets only one GetPdf download run at a time.
        /// </summary>
        private readonly SemaphoreSlim _getFileSemaphore = new SemaphoreSlim(1, 1);

        public HostHolidayService(string dataFolder, IDatabaseProvider connectionProvider, IUserService userService, ISynchronizationService synchronizationService, IUserIndicationService userIndicationService, IPdfService pdfService, IExceptionService exceptionService)
            : base(connectionProvider, userService, synchronizationService, userIndicationService, pdfService, exceptionService)
        {
            _dataFolder = dataFolder;
        }

        public override Task<bool> DeleteHolidayPdf(HolidayRequest request)
        {
            // As on UWP the file is looked up with create, so a null request counts as deleted.
            var file = GetFile(request);
            // For a non-null request, the lookup has just made the folder and an empty file.
            // Deleting that file follows, so afterwards no file remains whether or not one was
            // stored before.
            if (file == null)
            {
                return Task.FromResult(true);
            }

            var success = true;
            try
            {
                File.Delete(file);
            }
            catch (Exception e)
            {
                success = false;
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);
            }
            return Task.FromResult(success);
        }

        /// <summary>
        /// Creates no folders and returns null when the file is missing.
        /// </summary>
        public override Task<string> GetHolidayPdfPath(HolidayRequest request)
        {
            // A null request throws in GetFilename here, because request.Id is read.
            var filePath = Path.Combine(DistrictFolder(), GetFilename(request));
            return Task.FromResult(File.Exists(filePath) ? filePath : null);
        }

        public override string GetFilename(HolidayRequest request)
        {
            // A request without an id gets the "pending" suffix, e.g. "7_pending.pdf", later "7_42.pdf".
            var id = request.Id.HasValue ? request.Id.ToString() : "pending";
            return $"{request.UserId}_{id}.pdf";
        }

        public override async Task CheckNonSendedPdfs()
        {
            // Only rows that are synced, have a backend id and have no uploaded PDF are selected.
            var requests = await MainConnection.GetTable<HolidayRequest>(item => !item.PdfUploaded
                && item.SyncStatus == SynchronizationStatus.Ok && item.ExternalId > 0, false);
            var index = 0;
            foreach (var request in requests)
            {
                // The index is read before it is incremented, so the first notification reports 0
                // of Count.
                SynchronizationService.SendProgressNotification<HolidayRequest>(new SynchronizationEventArgs("Sende lokale PDFs", index++, requests.Count));
                await SendPdf(request);
            }
        }

        public override async Task CheckNonDownloadedPdfs()
        {
            var requests = await MainConnection.GetTable<HolidayRequest>(item => item.SyncStatus == SynchronizationStatus.Ok && item.ExternalId > 0, false);
            var index = 0;
            foreach (var request in requests)
            {
                // Looking up without create leaves stored files untouched. With create, each one
                // would be emptied.
                var file = GetFile(request, false);

                SynchronizationService.SendProgressNotification<HolidayRequest>(new SynchronizationEventArgs("Überprüfe lokale PDFs", index++, requests.Count));
                if (file == null)
                {
                    // The result of GetPdf is not read, so a failed download is logged and the
                    // loop goes on to the next row.
                    await GetPdf(request);
                }
            }
        }

        public override async Task<HolidayRequest> UpdatePendingRequest()
        {
            if (PendingRequest == null)
            {
                return null;
            }

            // The file name depends on the id, so the file is looked up before the request is updated.
            string file = null;
            // Only a request without an id has a file under the "pending" name that will need
            // renaming.
            if (PendingRequest.Id.HasValue == false)
            {
                file = GetFile(PendingRequest, false);
            }

            var request = await base.UpdatePendingRequest();
            if (request == null)
            {
                return null;
            }

            if (file != null)
            {
                // The file stays in its folder and is renamed to the name for the new id, for
                // example "7_pending.pdf" to "7_42.pdf". The overwrite flag replaces any file
                // already under that name.
                File.Move(file, Path.Combine(Path.GetDirectoryName(file), GetFilename(request)), true);
            }

            return request;
        }

        public override async Task<bool> GetPdf(HolidayRequest request)
        {
            // The contracts are checked before waiting, so a request that fails them never takes
            // the semaphore.
            SimpleContracts.RequiresNotNull(request, nameof(request));
            SimpleContracts.Requires(request.ExternalId > 0, $"{nameof(request.ExternalId)} muss definiert sein");

            await _getFileSemaphore.WaitAsync();
            var success = true;
            try
            {
                var path = $"{IndexName}/vacations/{request.ExternalId}/pdf";
                await PdfService.DownloadPdf(path, GetFilename(request), new List<string>
                {
                    HolidayFolderName,
                    UserService.CurrentUser.DistrictId
                });
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);
                // The bool returned by DownloadPdf is not read, so success becomes false only
                // through an exception.
                success = false;
            }
            // Each exception from the download is caught above, so Release is reached on every
            // path after WaitAsync.
            _getFileSemaphore.Release();
            return success;
        }

        public override async Task<bool> SendPdf(HolidayRequest request)
        {
            SimpleContracts.RequiresNotNull(request, nameof(request));
            SimpleContracts.Requires(request.ExternalId > 0, $"{nameof(request.ExternalId)} muss definiert sein");
            var success = true;
            try
            {
                var path = $"{IndexName}/vacations/{request.ExternalId}/pdf";
                var accessToken = await UserService.GetAccessToken();
                var authorization = $@"Accesstoken token=""{accessToken}""";
                // A rest service for the base URL is created on each call.
                var restService = RestClientCreationService.GetRestService<IRestSyncService<HolidayRequest>>(BaseUrl);
                var file = GetFile(request, false);
                if (file == null)
                {
                    // Leaving here skips the status update below, so the request keeps its flags.
                    return false;
                }
                // The file is opened read-only and closed once the multipart send has finished.
                using (var stream = File.OpenRead(file))
                {
                    await restService.SendMultipartStream(path, authorization, stream);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);
                success = false;
            }
            // Saved even when the upload failed; PdfUploaded stays false, so CheckNonSendedPdfs retries it.
            request.SyncStatus = SynchronizationStatus.Ok;
            request.PdfUploaded = success;
            await MainConnection.UpdateItem(request);
            return success;
        }

        private string DistrictFolder()
        {
            // The folder is <data>/<HolidayFolderName>/<DistrictId of the current user>, and it is
            // not created here.
            return Path.Combine(_dataFolder, HolidayFolderName, UserService.CurrentUser.DistrictId);
        }

        /// <summary>
        /// With create the folders are made and an empty file replaces any stored one (as
        /// ReplaceExisting does); without it a missing file gives null.
        /// </summary>
        private string GetFile(HolidayRequest request, bool create = true)
        {
            if (request == null)
            {
                return null;
            }

            var file = Path.Combine(DistrictFolder(), GetFilename(request));
            if (create)
            {
                Directory.CreateDirectory(DistrictFolder());
                // File.Create truncates a stored file to zero length. Dispose closes the handle at
                // once, so a later delete or move of the file is not blocked by it.
                File.Create(file).Dispose();
                return file;
            }

            // Without create, nothing is made and only an existing file path is returned.
            return File.Exists(file) ? file : null;
        }
    }
}

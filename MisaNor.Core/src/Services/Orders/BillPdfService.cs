/*
 * Downloads invoice PDFs for bills in the local SQLite database and tracks them through BillMedia
 * rows. DownloadAllBills takes the bills created from the start of the previous quarter to the end
 * of the current one and drops those whose media is already downloaded or marked NoPdf. It then
 * starts one task per remaining bill, and a semaphore limits how many run at once. Each task gets
 * a BillMedia from GetBillMedia (the local row, or else one fetched from the documents endpoint
 * and stored), downloads the PDF through PdfService and releases a semaphore slot, which also
 * advances progress. Separately, BillMedia items received through the messenger are queued and
 * downloaded later by DownloadMissingMediae, over WiFi only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Exceptions;
using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Users;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Net.Http;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using SQLite;
using Stopwatch = Prinonor.Common.Debugging.Stopwatch;

namespace MisaNor.Core.Services.Orders
{
    public abstract class BillPdfService : DatabaseAware, IBillPdfService
    {
        /// <summary>
        /// Starts at count zero, so every download task blocks until DownloadAllBills releases the
        /// first slots. Its maximum is MaxPdfDownloadTasks, and a release beyond that throws, which
        /// TryToReleaseSempahore catches and logs.
        /// </summary>
        private readonly SemaphoreSlim _downloadSemaphore;
        private MvxSubscriptionToken _billMediaRequestToken;
        /// <summary>
        /// Queue of media received through the messenger, with no two entries sharing a Url.
        /// HandleBillMediaResponse fills it and DownloadMissingMediae drains it.
        /// </summary>
        private readonly List<BillMedia> _toDownloadMediae;
        private readonly INetworkConnection _networkConnection;
        private readonly IWebRequestService _webRequestService;
        private readonly IUserService _userService;
        protected readonly IPdfService PdfService;


        // Added for reporting progress
        private ICommand _progressCommand = null;
        /// <summary>
        /// Progress totals read by TryToReleaseSempahore; _currentDownload is incremented with
        /// Interlocked because download tasks release slots concurrently.
        /// </summary>
        private int _maxDownloads = 0;
        private int _currentDownload = 0;

        protected BillPdfService(IDatabaseProvider connectionProvider,
            IMvxMessenger messenger,
            INetworkConnection networkConnection,
            IWebRequestService webRequestService,
            IUserService userService,
            IPdfService pdfService)
            : base(connectionProvider)
        {
            _networkConnection = networkConnection;
            _webRequestService = webRequestService;
            _userService = userService;
            PdfService = pdfService;
            _toDownloadMediae = new List<BillMedia>();

            // Kept in a field because MvvmCross drops a subscription once its token is garbage
            // collected.
            _billMediaRequestToken = messenger.Subscribe<HandleResponse<BillMedia>>(HandleBillMediaResponse);
            _downloadSemaphore = new SemaphoreSlim(0, GlobalConstants.MaxPdfDownloadTasks);
        }

        public abstract string GetPdfFolderName();

        /// <summary>
        /// Removes the PDF file of every BillMedia row for the given bills, then deletes those rows
        /// in one call.
        /// </summary>
        public async Task DeletePdfs(List<Bill> bills)
        {
            var ids = bills.Select(item => item.Id);
            var billMedia = await MainConnection.GetTable<BillMedia>(item => ids.Contains(item.BillId));
            foreach (var media in billMedia)
            {
                await PdfService.DeletePdf(media.PdfFileName, GlobalConstants.BillPdfFolderName);
            }

            await MainConnection.DeleteItems(billMedia);
        }

        /// <summary>
        /// Runs a raw prepared statement on a worker thread over the synchronous connection and
        /// returns the Ids of bills created in the previous and current quarter.
        /// </summary>
        private Task<List<string>> GetBillIdsForQuarters()
        {
            return Task.Run(() =>
            {
                var start = DateTime.Now.GetStartOfQuarter();
                var end = DateTime.Now.GetEndOfQuarter();
                // Stepping one month back from the current quarter's start lands inside the
                // previous quarter. With calendar quarters on 15 May: start is 1 April, 1 March
                // gives 1 January, and end is the end of June.
                var startOfPrevQuarter = start.AddMonths(-1).GetStartOfQuarter();
                Logger.Info($"Getting BillIds from {startOfPrevQuarter} to {end}");


                var sync = (SQLiteConnection) SynchronousMainConnection;
                var bills = sync.GetMapping(typeof(Bill));
                // CreationDate is compared with Ticks, matching DateTime columns that SQLite-net
                // stores as ticks.
                var query =
                    $"SELECT Id FROM {bills.TableName} WHERE CreationDate>={startOfPrevQuarter.Ticks} AND CreationDate<={end.Ticks}";
                Logger.Info(query);

                var statement = SQLite3.Prepare2(sync.Handle, query);

                var result = new List<string>();
                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                    result.Add(SQLite3.ColumnText16(statement, 0));
                }
                // Finalize releases the native statement; skipping it would leak the prepared
                // statement.
                SQLite3.Finalize(statement);

                return result;
            });
        }

        /// <summary>
        /// Same window as GetBillIdsForQuarters, but returns only bills joined to a BillMedia row
        /// that is Downloaded or NoPdf. A bill with several such rows is listed once per row, which
        /// only affects the Contains check in DownloadAllBills.
        /// </summary>
        private Task<List<string>> GetDownloadedBillMediaIds()
        {
            return Task.Run(() =>
            {
                var start = DateTime.Now.GetStartOfQuarter();
                var end = DateTime.Now.GetEndOfQuarter();
                var startOfPrevQuarter = start.AddMonths(-1).GetStartOfQuarter();
                Logger.Info($"Getting BillIds from {startOfPrevQuarter} to {end}");

                var sync = (SQLiteConnection) SynchronousMainConnection;
                var bills = sync.GetMapping(typeof(Bill));
                var mediae = sync.GetMapping(typeof(BillMedia));
                var query =
                    $"SELECT b.Id FROM {bills.TableName} b, {mediae.TableName} bm WHERE b.CreationDate>={startOfPrevQuarter.Ticks} AND b.CreationDate<={end.Ticks} AND b.Id=bm.BillId AND (bm.Downloaded=1 OR bm.NoPdf=1)";
                Logger.Info(query);

                var statement = SQLite3.Prepare2(sync.Handle, query);

                var result = new List<string>();
                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                    result.Add(SQLite3.ColumnText16(statement, 0));
                }
                SQLite3.Finalize(statement);

                return result;
            });
        }


        /// <summary>
        /// The whole run happens on a worker thread. The returned task completes once every
        /// per-bill task has finished.
        /// </summary>
        public Task DownloadAllBills(ICommand progressCommand = null)
        {
            return Task.Run(async () =>
            {
                var args = new SynchronizationEventArgs("Rechnungen werden heruntergeladen", 0, 0, false);
                progressCommand?.Execute(args);

                var watch = Stopwatch.StartNew();
                var billIds = await GetBillIdsForQuarters();
                var downloadedBillIds = await GetDownloadedBillMediaIds();

                // Leaves only bills with no finished or no-PDF media. For example, 30 bills in the
                // window with 12 already handled leaves 18 downloads.
                billIds = billIds.Where(item => !downloadedBillIds.Contains(item)).ToList();

                // Get the AccessToken...
                var token = await _userService.GetAccessToken();
                // A missing token throws before any task is created, so nothing is downloaded.
                if (string.IsNullOrWhiteSpace(token))
                    throw new Exception("Der AccessToken ist nicht definiert.");

                var accessToken = $"token=\"{token}\"";
                // Progress fields are set before the tasks exist, because the first releases read
                // them.
                _progressCommand = progressCommand;
                _currentDownload = 0;

                // ToList starts every task at once; each one immediately waits on the semaphore.
                var tasks = billIds.Select(billId => CreateDownloadPdfTask(billId, accessToken)).ToList();

                _maxDownloads = tasks.Count;

                // With 18 tasks and a limit of 4, four slots open. Each finishing task releases
                // one more, so at most four downloads run at a time. With no tasks the count is 0
                // and nothing is released.
                var initialReleasing = Math.Min(_maxDownloads, GlobalConstants.MaxPdfDownloadTasks);
                TryToReleaseSempahore(null, initialReleasing);

                await Task.WhenAll(tasks);
                watch.Stop();
                Logger.Log("All PDFs downloaded", Severity.Information);
                watch.Log(null, "DownloadAllBills");
            });
        }

        /// <summary>
        /// Persists a BillMedia for one bill. Without JSON (noPdf) the file name is built from the
        /// bill id and URL, so each bill gets its own placeholder. The stored Url appends "pdf" to
        /// the documents URL, and DownloadBillMedia later fetches from it.
        /// </summary>
        private async Task<BillMedia> CreateNewBillMedia(Rootobject json, string id, Uri url, bool noPdf = false)
        {
            SimpleContracts.Requires(json != null || noPdf, $"BillId={id}: Wenn \"{nameof(json)}\" == null, dann muss \"{nameof(noPdf)}\" true sein!");
            var pdfFilename = noPdf ? $"nopdf_{id}_{url}" : json?.Pdf;

            var newMedia = new BillMedia
            {
                BillId = id,
                PdfFileName = pdfFilename,
                Url = $"{url}pdf",
                NoPdf = noPdf,
                Downloaded = false
            };
            await MainConnection.UpdateItem(newMedia);
            return newMedia;
        }


        /// <summary>
        /// When online, fetches the document list and stores a new media row. Request and parse
        /// errors are only logged. Either way it returns all local rows for the bill, so offline
        /// calls return what is cached. A blank id returns an empty list without any request.
        /// </summary>
        public async Task<List<BillMedia>> GetBillMediaeForBill(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
                return new List<BillMedia>();

            // Get the AccessToken...
            var token = await _userService.GetAccessToken();
            if (string.IsNullOrWhiteSpace(token))
                throw new Exception("Der AccessToken ist nicht definiert.");

            var accessToken = $"token=\"{token}\"";

            var uri = $"{GlobalConstants.BaseUrl}/{GlobalConstants.IndexName}/invoices/{id}/documents/";
            try
            {
                var url = new Uri(uri);

                if (_networkConnection.IsConnectedToNetwork())
                {
                    var client = HttpClientProvider.DefaultProvider.Client;
                    // Sets the header on the shared client's defaults, so it applies to every
                    // later request through that client.
                    client.DefaultRequestHeaders.Authorization =
                        new global::System.Net.Http.Headers.AuthenticationHeaderValue("Accesstoken", accessToken);
                    var response = await client.GetStringAsync(url);
                    var json = JsonConvert.DeserializeObject<Rootobject>(response);
                    await CreateNewBillMedia(json, id, url);
                }
            }
            catch (Exception e)
            {
                Logger.Log(uri + ": Message=" + e.Message);
            }


            return await MainConnection.GetTable<BillMedia>(media => media.BillId == id);
        }

        /// <summary>
        /// Returns the stored media if one exists. Otherwise it asks the server, using the passed
        /// accessToken or a freshly fetched one. It returns null when offline, on network or parse
        /// errors, or on a non-4xx error status.
        /// </summary>
        public async Task<BillMedia> GetBillMedia(string billId, string accessToken = null)
        {
            var media = await MainConnection.GetItem<BillMedia>(item => item.BillId == billId);
            if (media != null) return media;

            // Get the AccessToken...
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                var token = await _userService.GetAccessToken();
                if (string.IsNullOrWhiteSpace(token))
                    throw new Exception("Der AccessToken ist nicht definiert.");

                accessToken = $"token=\"{token}\"";
            }


            var uri = $"{GlobalConstants.BaseUrl}/{GlobalConstants.IndexName}/invoices/{billId}/documents/";
            var notExistsError = false;
            var url = new Uri(uri);
            try
            {
                if (_networkConnection.IsConnectedToNetwork())
                {
                    var client = HttpClientProvider.DefaultProvider.Client;
                    client.DefaultRequestHeaders.Authorization =
                        new global::System.Net.Http.Headers.AuthenticationHeaderValue("Accesstoken", accessToken);
                    // GetAsync is used instead of GetStringAsync so the status code is still
                    // available after EnsureSuccessStatusCode throws.
                    var response = await client.GetAsync(url);

                    try
                    {
                        response.EnsureSuccessStatusCode();
                        var content = await response.Content.ReadAsStringAsync();

                        var json = JsonConvert.DeserializeObject<Rootobject>(content);
                        media = await CreateNewBillMedia(json, billId, url);
                    }
                    catch (HttpRequestException e)
                    {
                        // A 4xx status means the bill has no documents and is not logged. For
                        // example, 404 leads to a NoPdf placeholder below, while 500 is logged and
                        // the method returns null, so a later run retries.
                        notExistsError = (int) response.StatusCode >= 400 &&
                                         (int) response.StatusCode <= 499;
                        if (!notExistsError)
                        {
                            Logger.Error(
                                $"{uri}: Message={e.Message}, StatusCode={response.StatusCode}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(uri + ": Message=" + e.Message);
                // Deserialisation or database errors inside the request block end here, so no
                // placeholder is stored for them.
                return null;
            }
            

            // Storing a NoPdf placeholder means later runs skip this bill instead of requesting it
            // again.
            if (notExistsError)
            {
                try
                {
                    media = await CreateNewBillMedia(null, billId, url, true);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    Logger.Error(e.StackTrace);

                    return null;
                }
            }

            return media;
        }


        private void HandleBillMediaResponse(HandleResponse<BillMedia> obj)
        {
            // Items whose Url is already queued are ignored, so repeated messages for the same
            // media do not cause repeated downloads.
            var index = _toDownloadMediae.FindIndex(item => item.Url.Equals(obj.RequestItem.Url));
            if (index < 0)
            {
                _toDownloadMediae.Add(obj.RequestItem);
            }
        }

        public async Task DownloadMissingMediae()
        {
            // Both checks are required; on mobile data without WiFi the queue is left untouched
            // for a later call.
            if (!_networkConnection.IsConnectedToNetwork() || !_networkConnection.IsConnectedViaWifi())
            {
                Logger.Log(
                    $"Connected to Network={_networkConnection.IsConnectedToNetwork()}; ConnectedViaWifi={_networkConnection.IsConnectedViaWifi()}",
                    Severity.Warning);
                return;
            }

            // Snapshot, so items the handler adds during the awaits are neither enumerated nor
            // removed here.
            var pending = _toDownloadMediae.ToList();
            foreach (var downloadMedia in pending)
            {
                await DownloadBillMedia(downloadMedia);
            }

            // Processed items are removed even where single downloads failed, since DownloadBillMedia
            // handles its own errors; failed items are not retried from this queue.
            _toDownloadMediae.RemoveAll(pending.Contains);
        }


        /// <summary>
        /// Downloads the PDF at media.Url into the bill PDF folder and saves the Downloaded flag.
        /// </summary>
        public async Task<bool> DownloadBillMedia(BillMedia media)
        {
            try
            {
                var url = new Uri(media.Url);
                media.Downloaded =
                    await PdfService.DownloadPdf(url, media.PdfFileName, GlobalConstants.BillPdfFolderName, false);

                await MainConnection.UpdateItem(media);
                // A download that saved nothing (no network or an error status) is a failure.
                return media.Downloaded;
            }
            catch (PdfDownloadException e)
            {
                // Example: a 404 sets NoPdf, which is saved below. A 503 is logged, leaves NoPdf
                // false and skips the save.
                media.NoPdf = (int) e.StatusCode >= 400 && (int) e.StatusCode <= 499;

                if (!media.NoPdf)
                {
                    Logger.Error(
                        $"url={media.Url}; Status={e.StatusCode}; Message={e.Message}");
                    Logger.Error(e.StackTrace);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                // Returns false for errors other than PdfDownloadException; a PDF status error
                // thrown as PdfDownloadException still returns true.
                return false;
            }

            // Only the NoPdf change is persisted here; a failed save is logged and not passed to
            // the caller.
            if (media.NoPdf)
            {
                try
                {
                    await MainConnection.UpdateItem(media);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    Logger.Error(e.StackTrace);
                }
            }

            return true;
        }

        private Task CreateDownloadPdfTask(string billId, string accessToken)
        {
            // Each bill's wait and work runs on the thread pool, so creating all tasks does not
            // block the caller.
            return Task.Run(async () => { await DownloadBillPdfWithSemaphore(billId, accessToken); });
        }

        /// <summary>
        /// Every exit below releases one slot, so the next waiting bill can start. A missed release
        /// would leave a slot unused for the rest of the run. On cancellation each waiting task
        /// wakes in turn, releases and returns, so the remaining queue empties quickly.
        /// </summary>
        private async Task DownloadBillPdfWithSemaphore(string billId, string accessToken)
        {
            await _downloadSemaphore.WaitAsync();
            Logger.Debug("PDF::Bill=" + billId + " ready for download");
            if (SynchronizationService.CancelSync)
            {
                Logger.Info("Cancelling Task for Bill=" + billId);
                TryToReleaseSempahore(billId);
                return;
            }

            if (!_networkConnection.IsConnectedToNetwork())
            {
                LoggerExtensions.ForAll("PDF::Bill=" + billId + " no internet-connection! Skipping Download!");
                TryToReleaseSempahore(billId);
                return;
            }

            if (string.IsNullOrWhiteSpace(billId) || string.IsNullOrWhiteSpace(accessToken))
            {
                // Only whether the token is blank is logged, not its value.
                LoggerExtensions.ForAll($"Wrong Parameters: billId={billId}; accessToken={string.IsNullOrWhiteSpace(accessToken)}");
                TryToReleaseSempahore(billId);
                return;
            }

            // Creates the media row on demand and may store a NoPdf placeholder instead.
            var media = await GetBillMedia(billId, accessToken);
            if (media == null)
            {
                LoggerExtensions.ForAll("Download [" + billId + "] from BillMedia not successful. Skipping PDF-Download.");
                TryToReleaseSempahore(billId);
                return;
            }

            if (media.NoPdf)
            {
                Logger.Debug("Bill=" + billId + " has no PDF-File.");
                TryToReleaseSempahore(billId);
                return;
            }

            if (media.Downloaded)
            {
                Logger.Debug("Media for Bill=" + billId + " already downloaded.");
                TryToReleaseSempahore(billId);
                return;
            }

            var result = await DownloadBillMedia(media);
            if (result)
            {
                Logger.Debug("PDF for Bill=" + billId + " downloaded!");
            }

            TryToReleaseSempahore(billId);
        }


        /// <summary>
        /// Releases slots and reports progress. A count of zero does nothing. Progress advances
        /// only for a single-slot release, so the initial batch release of several slots is not
        /// counted as a finished download. Release errors, such as exceeding the maximum count, are
        /// logged and swallowed.
        /// </summary>
        private void TryToReleaseSempahore(string billId = null, int releasingCount = 1)
        {
            if (releasingCount == 0)
            {
                Logger.Info($"{nameof(releasingCount)}={releasingCount}! Nothing to release.");
                return;
            }

            if (releasingCount == 1 && _progressCommand != null)
            {
                Interlocked.Increment(ref _currentDownload);
                var args =
                    new SynchronizationEventArgs("Rechnungen werden heruntergeladen", _currentDownload, _maxDownloads, true);
                _progressCommand.Execute(args);
            }

            try
            {
                Logger.Debug(string.IsNullOrWhiteSpace(billId)
                    ? $"Releasing {releasingCount} Semaphore(s)."
                    : $"Releasing {releasingCount} Semaphore(s) from BillId={billId}.");
                _downloadSemaphore.Release(releasingCount);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
            }
        }
    }
}

/*
 * Uploads and deletes the seminar and consultant PDFs of a seminar order, kept in a seminar folder
 * under the app's local storage. SendSeminarPdf checks each PDF kind for order entries and an
 * unset send flag. SendPdf then opens the stored file and posts it as a multipart stream with the
 * user's access token. The flags on the order record which uploads succeeded, so a repeated call
 * skips them. DeleteLocalPdf removes the same files, located with the same kind names "seminar"
 * and "consultant".
 */
using System;
using MisaNor.Core;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.CustomerConditions;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.RestWrapper.Seminars;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Rest;
using Prinonor.Common;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;
using MvvmCross;
using Windows.Storage.Streams;
using WinRTXamlToolkit.IO.Extensions;

namespace MisaNor.UWP.Services.Seminars
{
    public class StoreSeminarService : SeminarService
    {
        /// <summary>
        /// Appended to the seminar's external id to form the upload path, e.g. ExternalId 42 gives
        /// "seminars/42/seminarpdf".
        /// </summary>
        public const string SeminarPdfEndpointKey = "seminarpdf";

        public const string ConsultantPdfEndpointKey = "consultantpdf";

        public StoreSeminarService(IDatabaseConnectionService connectionProvider, ICustomerConditionService customerConditionService, IArticleService articleService,
            IUserService userService,
            IPdfService pdfService) : base(
            connectionProvider, customerConditionService, articleService, userService, pdfService)
        {
        }

        /// <summary>
        /// Deletes a file only for a kind that has cart items; a null or empty list skips that
        /// kind.
        /// </summary>
        public override async Task DeleteLocalPdf(OrderSeminar orderSeminar)
        {
            if (orderSeminar.ShoppingCartItemConsultantUse != null &&
                orderSeminar.ShoppingCartItemConsultantUse.Any())
            {
                // This overload opens an existing file with GetFileAsync, so a kind with items but
                // no stored file fails here instead of being skipped.
                var consultantFile = await GetFile(orderSeminar, "consultant");
                await consultantFile.DeleteAsync();
            }

            if (orderSeminar.ShoppingCartItemSeminar != null && orderSeminar.ShoppingCartItemSeminar.Any())
            {
                var seminarFile = await GetFile(orderSeminar, "seminar");
                await seminarFile.DeleteAsync();
            }
        }

        public override async Task<OrderSeminar> SendSeminarPdf(SeminarOrderWrapper seminar, OrderSeminar order)
        {
            // A null entry list counts as no PDF of that kind, through the null-conditional call
            // and the false fallback.
            var seminarPdf = seminar.SeminarOrderEntries?.Any() ?? false;
            var consultantPdf = seminar.ConsultantOrderEntries?.Any() ?? false;
            // The token is fetched once and reused for both uploads.
            var accessToken = $"Accesstoken token=\"{await UserService.GetAccessToken()}\"";

            //Code Seminarpdf
            if (seminarPdf && !order.SeminarPdfSend)
            {
                var privateEndpoint = $"seminars/{seminar.ExternalId}/{SeminarPdfEndpointKey}";

                await SendPdf(seminar, order, "seminar", privateEndpoint, accessToken);
                // The flag is set only after SendPdf returns. If the upload throws, the flag stays
                // false and the exception leaves this method, so the consultant PDF is not tried
                // in that call.
                order.SeminarPdfSend = true;
            }
            else
                Logger.Info(
                    $"SeminarId={order.Id}::Entweder kein Seminar oder wurde schon gesendet! seminarPdf={seminarPdf}; order.SeminarPdfSend={order.SeminarPdfSend}",
                    member: nameof(SendSeminarPdf));

            //Code Consultantpdf
            if (consultantPdf && !order.ConsultantPdfSend)
            {
                var privateEndpoint = $"seminars/{seminar.ExternalId}/{ConsultantPdfEndpointKey}";

                await SendPdf(seminar, order, "consultant", privateEndpoint, accessToken);
                // The caller gets back the same order instance with its flags updated and must
                // store it for later calls to skip finished uploads.
                order.ConsultantPdfSend = true;
            }
            else
                Logger.Info(
                    $"SeminarId={order.Id}::Entweder kein Facharbeitereinsatz oder wurde schon gesendet! consultantPdf={consultantPdf}; order.ConsultantPdfSend={order.ConsultantPdfSend}",
                    member: nameof(SendSeminarPdf));

            // Both flags may already be true, in which case nothing is sent and the order is
            // returned unchanged.
            return order;
        }

        private async Task SendPdf(SeminarOrderWrapper request, OrderSeminar order,
            string type,
            string endpoint,
            string accessToken)
        {
            SimpleContracts.RequiresNotNull(request, nameof(request));
            SimpleContracts.RequiresNotNull(order, nameof(order));
            SimpleContracts.RequiresNotNull(type, nameof(type));
            SimpleContracts.RequiresNotNull(endpoint, nameof(endpoint));
            SimpleContracts.RequiresNotNull(accessToken, nameof(accessToken));

            // The REST client is built for the base URL plus index name; the per-seminar endpoint
            // is passed separately to the upload call.
            var uri = $"{GlobalConstants.BaseUrl}/{GlobalConstants.IndexName}";
            var restService = RestClientCreationService.GetRestService<IRestSyncService<SeminarOrderWrapper>>(uri);
            // create is false, so the stored PDF is opened as it is, not replaced by an empty
            // file.
            var file = await GetFile(request, order, type, false);
            if (file == null)
            {
                var filename = GetFilename(order, type);
                throw new global::System.IO.FileNotFoundException($"File[{filename}] not found");
            }

            // The stream stays open for the whole upload and is disposed afterwards, whether the
            // upload succeeds or fails.
            using (var stream = await file.OpenStreamForReadAsync())
            {
                try
                {
                    await restService.SendMultipartStream(endpoint, accessToken, stream);
                }
                catch (global::System.Exception exception)
                {
                    Logger.Error(exception.Message, member: nameof(SendPdf));
                    Logger.Error(exception.StackTrace, member: nameof(SendPdf));

                    // The failure is logged, passed to the exception service under the order's
                    // creating user, and rethrown so SendSeminarPdf leaves the send flag unset.
                    await Mvx.IoCProvider.Resolve<IExceptionService>().HandleException(
                        new Core.Models.Exceptions.HandledException(order.CreatingUserId, exception));
                    throw exception;
                }
            }
        }

        private async Task<StorageFile> GetFile(SeminarOrderWrapper request, OrderSeminar order, string type,
            bool create = true)
        {
            // A default request yields null instead of a file.
            if (request == default)
            {
                return null;
            }

            var localfolder = ApplicationData.Current.LocalFolder;

            var containsFolder =
                await localfolder.ContainsFolderAsync(GlobalConstants.SeminarFolderName);

            StorageFolder seminarFolder;
            // The seminar folder is created on first use, so later lookups in it have a parent
            // folder.
            if (containsFolder)
            {
                seminarFolder = await localfolder.GetFolderAsync(GlobalConstants.SeminarFolderName);
            }
            else
            {
                seminarFolder = await localfolder.CreateFolderAsync(GlobalConstants.SeminarFolderName);
            }
            
            var filename = GetFilename(order, type);
            StorageFile file;
            if (create)
            {
                // ReplaceExisting overwrites any earlier file of the same name, leaving an empty
                // file for the caller to write.
                file = await seminarFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);
            }
            else
            {
                file = await seminarFolder.GetFileAsync(filename);
            }

            return file;
        }
        
        /// <summary>
        /// Unlike the other overload, this one takes no request and never creates a file, so
        /// deletion acts only on files that already exist.
        /// </summary>
        private async Task<StorageFile> GetFile(OrderSeminar order, string type)
        {
            var localfolder = ApplicationData.Current.LocalFolder;

            var containsFolder =
                await localfolder.ContainsFolderAsync(GlobalConstants.SeminarFolderName);

            StorageFolder seminarFolder;
            if (containsFolder)
            {
                seminarFolder = await localfolder.GetFolderAsync(GlobalConstants.SeminarFolderName);
            }
            else
            {
                seminarFolder = await localfolder.CreateFolderAsync(GlobalConstants.SeminarFolderName);
            }

            var filename = GetFilename(order, type);
            return await seminarFolder.GetFileAsync(filename);
        }
    }
}

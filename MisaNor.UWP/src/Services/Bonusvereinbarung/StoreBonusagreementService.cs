/*
 * Uploads bonus agreement PDFs and reports where they are kept, for the UWP app. SendPdf finds the
 * request's PDF through GetFile in a folder of the Documents library. It posts the PDF and the
 * agreement fields as a multipart form with the user's access token. Only after a successful
 * status does it mark the request synchronized and save it through MainConnection. CheckIfFileExit
 * reuses GetFile, while GetPdfFolderName derives a matching Documents path from the local app-data
 * path.
 */
namespace MisaNor.UWP.Services.Bonusvereinbarung
{
    using global::System;
    using global::System.IO;
    using global::System.Net.Http;
    using global::System.Net.Http.Headers;
    using global::System.Runtime.InteropServices.WindowsRuntime;
    using global::System.Text;
    using global::System.Threading.Tasks;

    using MisaNor.Core;
    using MisaNor.Core.Extensions;
    using MisaNor.Core.Models.BonusAgreements;
    using MisaNor.Core.Models.Synchronization;
    using MisaNor.Core.Services;
    using MisaNor.Core.Services.Bonusvereinbarung;
    using MisaNor.Core.Services.Rest;
    using MisaNor.Core.Services.Users;

    using Prinonor.Common.Debugging;
    using Prinonor.Common.Sqlite;

    using Windows.Storage;

    public class StoreBonusagreementService : BonusAgreementService
    {
        #region Constructors and Destructors

        public StoreBonusagreementService(IPdfService pdfService, IUserService userService, IDatabaseProvider connectionProvider)
            : base(pdfService, userService, connectionProvider)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns true only when the server accepted the upload; any exception or non-success
        /// status yields false and leaves the stored request unchanged.
        /// </summary>
        public override async Task<bool> SendPdf(BonusAgreementRequest request)
        {
            var success = true;

            try
            {
                var serviceEndpoint = $"{GlobalConstants.IndexName}/bonusagreements";
                var token = await UserService.GetAccessToken();
                // Wraps the token in quotes: a token abc becomes token="abc", sent as the header
                // value Accesstoken token="abc".
                var accesstoken = $"token=\"{token}\"";

                var service = RestClientCreationService.GetRestService<IRestSyncService<BonusAgreementRequest>>(GlobalConstants.BaseUrl);

                var file = await this.GetFile(request);

                // A missing file ends the call before any network work, so the request keeps its
                // current sync status.
                if (file == null)
                {
                    return false;
                }

                var endpoint = $"{GlobalConstants.BaseUrl}/{serviceEndpoint}";
                byte[] array = null;

                using (var stream = await file.OpenStreamForReadAsync())
                {
                    using (var reader = new BinaryReader(stream))
                    {
                        // Reads the whole PDF into memory in one call, using the stream length as
                        // the byte count.
                        array = reader.ReadBytes((int)stream.Length);
                    }
                }

                var uploadContent = new MultipartFormDataContent();
                uploadContent.Add(new ByteArrayContent(array), "pdf", request.Filename);
                // Sends the date with seconds and UTC offset, for example a value shaped like
                // yyyy-MM-ddTHH:mm:ss+01:00.
                uploadContent.Add(new StringContent(request.AgreementDate.ToString("yyyy-MM-ddTHH:mm:sszzz"), Encoding.UTF8), "agreementDate");
                uploadContent.Add(new StringContent(request.CustomerId, Encoding.UTF8), "customerNumber");
                uploadContent.Add(new StringContent(request.AnnualSales.ToString(), Encoding.UTF8), "annualSales");
                uploadContent.Add(new StringContent(request.Percentage.ToString(), Encoding.UTF8), "percentage");

                var uploadClient = new HttpClient();

                uploadClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Accesstoken", accesstoken);

                var response = await uploadClient.PostAsync(new Uri(endpoint), uploadContent);
                var responseString = await response.Content.ReadAsStringAsync();

                success = response.IsSuccessStatusCode;

                // The sync status and upload flag are persisted only after a successful status
                // code, so a failed upload can be retried later.
                if (success)
                {
                    request.SyncStatus = SynchronizationStatus.Ok;
                    request.PdfUploaded = success;

                    await this.MainConnection.UpdateItem(request);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);
                success = false;
            }

            return success;
        }

        public async Task<StorageFile> GetFile(BonusAgreementRequest request)
        {
            // A null request yields null, which CheckIfFileExit reports as a missing file.
            if (request == null) return null;

            try
            {
                var folder = KnownFolders.DocumentsLibrary;

                // A missing folder or file makes these lookups throw, which the catch below turns
                // into a null result.
                var bonusAgreementFolder = await folder.GetFolderAsync(GlobalConstants.BonusAgreementsFolderName);

                if (bonusAgreementFolder != null)
                {
                    return await bonusAgreementFolder.GetFileAsync(request.Filename);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);
            }

            return null;
        }

        public override async Task<bool> CheckIfFileExit(BonusAgreementRequest bonus)
        {
            var file = await GetFile(bonus);

            return file != null;
        }

        public override string GetPdfFolderName()
        {
            var folderPath = ApplicationData.Current.LocalFolder.Path;
            // Keeps everything before AppData and appends Documents; for
            // C:\Users\name\AppData\Local\Packages\app this gives C:\Users\name\Documents.
            folderPath = folderPath.Substring(0, folderPath.IndexOf("AppData")) + "Documents";
            return Path.Combine(folderPath, GlobalConstants.BonusAgreementsFolderName);
        }

        #endregion
    }
}

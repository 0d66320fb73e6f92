// The platform's stand-in for 007 StoreBonusagreementService: bonus agreement PDFs under
// <data>/Documents/Bonusvereinbarungen with System.IO instead of the Documents library; the same upload to the backend.
// The UWP code's SynchronizationStatus.None is the snapshot's Ok.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Bonusvereinbarung;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;

namespace MisaNor.Host.Services
{
    /// <summary>
    /// Bonus agreement PDFs are read from a folder under the data folder and posted with their form
    /// fields to the backend. The request is marked synced in the database only after the post
    /// succeeds.
    /// </summary>
    public class HostBonusAgreementService : BonusAgreementService
    {
        private readonly string _dataFolder;

        public HostBonusAgreementService(string dataFolder, IPdfService pdfService, IUserService userService, IDatabaseProvider connectionProvider)
            : base(pdfService, userService, connectionProvider)
        {
            _dataFolder = dataFolder;
        }

        public override async Task<bool> SendPdf(BonusAgreementRequest request)
        {
            var success = true;

            // Any exception from the token, the file read, the post or the database update is
            // logged and makes the result false.
            try
            {
                var token = await UserService.GetAccessToken();
                var file = GetFile(request);
                // A missing PDF ends the upload before any request is built, so it can be retried.
                if (file == null)
                {
                    return false;
                }

                // The form carries the file under "pdf" with the request's file name, plus four
                // text fields. AnnualSales and Percentage use ToString with the current culture,
                // so the decimal separator follows the machine's settings.
                var uploadContent = new MultipartFormDataContent();
                uploadContent.Add(new ByteArrayContent(await File.ReadAllBytesAsync(file)), "pdf", request.Filename);
                uploadContent.Add(new StringContent(request.AgreementDate.ToString("yyyy-MM-ddTHH:mm:sszzz"), Encoding.UTF8), "agreementDate");
                uploadContent.Add(new StringContent(request.CustomerId, Encoding.UTF8), "customerNumber");
                uploadContent.Add(new StringContent(request.AnnualSales.ToString(), Encoding.UTF8), "annualSales");
                uploadContent.Add(new StringContent(request.Percentage.ToString(), Encoding.UTF8), "percentage");

                // A new client is made for each upload. The header uses the scheme "Accesstoken"
                // with the parameter token="…".
                var uploadClient = new HttpClient();
                uploadClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Accesstoken", $"token=\"{token}\"");

                var response = await uploadClient.PostAsync(new Uri($"{GlobalConstants.BaseUrl}/{GlobalConstants.IndexName}/bonusagreements"), uploadContent);
                // An error status gives false without throwing, and the database row is then left
                // as it was.
                success = response.IsSuccessStatusCode;

                // The database is updated only after a success status.
                if (success)
                {
                    request.SyncStatus = SynchronizationStatus.Ok;
                    request.PdfUploaded = success;

                    await MainConnection.UpdateItem(request);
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

        public override Task<bool> CheckIfFileExit(BonusAgreementRequest bonus)
        {
            // This only checks that the file exists; no folder or file is created.
            return Task.FromResult(GetFile(bonus) != null);
        }

        public override string GetPdfFolderName()
        {
            // The path is <data>/Documents/<BonusAgreementsFolderName>, and the folder is not
            // created here.
            return Path.Combine(_dataFolder, "Documents", GlobalConstants.BonusAgreementsFolderName);
        }

        private string GetFile(BonusAgreementRequest request)
        {
            var file = request == null ? null : Path.Combine(GetPdfFolderName(), request.Filename);
            // A null request and a missing file both give null.
            return file != null && File.Exists(file) ? file : null;
        }
    }
}

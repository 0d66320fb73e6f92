// The platform's stand-in for what only Windows does here: 007 StorePdfService (pdftron; HostPdfService replaces its
// calls), StoreEmailService (e-mail compose), OpenWebUIService (browser), HolidayCsvExportService (file picker),
// LoggingService (log zips/uploads), UploadService and FixingDatabaseService (reads the absent ms-appx resource
// Content/Netto.csv). Each call is written to the console and does nothing else; results are neutral (false, null, empty).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.PdfTree;
using MisaNor.Core.Models.WebInterface;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Database;
using MisaNor.Core.Services.Email;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Logging;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.System;
using MisaNor.Core.ViewModels.Holidays.Models;
using MisaNor.Core.Wrapper.Synchronizable;
using Prinonor.Common.Debugging;

namespace MisaNor.Host.Services
{
    /// <summary>
    /// A single object answers all seven interfaces. Every member writes a "[Windows only]" line
    /// with its arguments to the console and returns a completed result of false, null, an empty
    /// string or nothing; no PDF, file, mail, browser or upload work is done.
    /// </summary>
    public class WindowsOnlyServices : IPdfService, IEmailService, IOpenWebUIService, IHolidayCsvExportService, ILoggingService, IUploadService, IFixingDatabaseService
    {
        /// <summary>
        /// Writes the line before returning, so the console output exists even when a caller never
        /// awaits the task. Callers that await it continue at once with the given result.
        /// </summary>
        private static Task<T> Write<T>(string call, T result)
        {
            Console.WriteLine($"[Windows only] {call}");
            return Task.FromResult(result);
        }

        /// <summary>
        /// The untyped form returns a Task&lt;object&gt; with a null result, which serves as a
        /// plain Task.
        /// </summary>
        private static Task Write(string call)
        {
            return Write<object>(call, null);
        }

        /// <summary>
        /// A null path tells the caller that no PDF was created. root may be null because the
        /// filename is read with ?. here.
        /// </summary>
        public Task<string> CreatePdf(PdfTreeRoot root, string foldername) => Write<string>($"CreatePdf({root?.Filename}, {foldername})", null);

        public Task<string> CreatePdf(PdfTreeRoot root, List<string> folders) => Write<string>($"CreatePdf({root?.Filename}, {Join(folders)})", null);

        public Task<string> CreatePdfForBonusAgreement(PdfTreeRoot root, List<string> folders) => Write<string>($"CreatePdfForBonusAgreement({root?.Filename}, {Join(folders)})", null);

        /// <summary>
        /// False reports the PDF as not downloaded. throwsHttpException is ignored, so these
        /// overloads never throw.
        /// </summary>
        public Task<bool> DownloadPdf(string endpoint, string filename, string folder, bool throwsHttpException = false) => Write($"DownloadPdf({endpoint}, {filename}, {folder})", false);

        public Task<bool> DownloadPdf(string endpoint, string filename, List<string> folders, bool throwsHttpException = false) => Write($"DownloadPdf({endpoint}, {filename}, {Join(folders)})", false);

        public Task<bool> DownloadPdf(Uri uri, string filename, string folder, bool throwsHttpException = false) => Write($"DownloadPdf({uri}, {filename}, {folder})", false);

        public Task<bool> DownloadPdf(Uri uri, string filename, List<string> folders, bool throwsHttpException = false) => Write($"DownloadPdf({uri}, {filename}, {Join(folders)})", false);

        /// <summary>
        /// False reports that no file was deleted.
        /// </summary>
        public Task<bool> DeletePdf(string filename, string folder) => Write($"DeletePdf({filename}, {folder})", false);

        public Task<bool> DeletePdf(string filename, List<string> folders) => Write($"DeletePdf({filename}, {Join(folders)})", false);

        public Task SendBonusAgreementMail(string customerId, string filename) => Write($"SendBonusAgreementMail({customerId}, {filename})");

        /// <summary>
        /// False reports that the backend page was not opened.
        /// </summary>
        public Task<bool> OpenBackendUI(WebUILocation location) => Write($"OpenBackendUI({location})", false);

        public Task DownloadAndSavePdf(MonthAndYearForCsvExport monthAndYear) => Write("DownloadAndSavePdf");

        /// <summary>
        /// Synchronous members discard the task from Write. The console line has already been
        /// written inside Write by the time it returns.
        /// </summary>
        public bool CanExportData()
        {
            Write("CanExportData");
            return false;
        }

        /// <summary>
        /// The log text itself goes to the console, so log output written through this service is
        /// still visible there.
        /// </summary>
        public Task LogToFile(Severity severity, string log) => Write($"LogToFile({severity}, {log})");

        /// <summary>
        /// Only the number of errors is printed; a null list prints as an empty value.
        /// </summary>
        public Task CheckAndSendLogFiles(List<SynchronizableWrapper> errors, bool syncSuccess) => Write($"CheckAndSendLogFiles({errors?.Count}, {syncSuccess})");

        public Task CleanUpLogFiles() => Write("CleanUpLogFiles");

        /// <summary>
        /// False reports that the database was not sent.
        /// </summary>
        public Task<bool> SendDb() => Write("SendDb", false);

        public Task LogBufferToFile() => Write("LogBufferToFile");

        /// <summary>
        /// An empty string rather than null, so callers can use the content without a null check.
        /// </summary>
        public string GetLogContent()
        {
            Write("GetLogContent");
            return string.Empty;
        }

        /// <summary>
        /// False reports that the upload did not happen.
        /// </summary>
        public Task<bool> UploadFile(string filename, string relativePath, string endpoint) => Write($"UploadFile({filename}, {relativePath}, {endpoint})", false);

        /// <summary>
        /// Null, as the UWP service answers when its resource cannot be read.
        /// </summary>
        public Task<IDictionary<object, object>> LoadDataForSchema(int schema) => Write<IDictionary<object, object>>($"LoadDataForSchema({schema})", null);

        /// <summary>
        /// Formats a folder list for the console line. A null list gives "null", and
        /// ["Seminare","Pdf"] gives "Seminare/Pdf".
        /// </summary>
        private static string Join(List<string> folders) => folders == null ? "null" : string.Join("/", folders);
    }
}

using System;
using MisaNor.Core.Application;
using Prinonor.Common.Debugging;

namespace MisaNor.Core
{
    public static class GlobalConstants
    {
        /// <summary>
        /// Compile-time constants are inlined into callers, so changing these needs a rebuild of
        /// every referencing assembly.
        /// </summary>
        public const bool EnableUserSettingsDebugView = true;
        public const bool UseViews = true;

        public static readonly string CustomerTourHeaderAssigned = "Dieser Tour zugewiesen";
        public static readonly string CustomerTourHeaderNoTourAssigned = "Keiner Tour zugeordnet";
        public static readonly string CustomerTourHeaderOtherTourAssigned = "Nicht dieser Tour zugeordnet";

        public static readonly string QsInstallerUri = "alcinasideloadingdev";
        public static readonly string TestInstallerUri = "alcinasideloadingtest";
        public static readonly string LiveInstallerUri = "alcinasideloadinglive";

        public static readonly string LiveSystemUrL = "https://salesapp.example";
        public static readonly string TestSystemUrl = "https://salesapp-dev.example";
        public static readonly string QsSystemUrl = "https://salesapp-qs.example";
        public static readonly string LocalhostSystemUrl = "http://localhost.salesapp.example";

        public static readonly string LiveUpdateUrl = "https://salesapp.example/app/updates/";
        public static readonly string TestUpdateUrl = "https://salesapp-dev.example/app/updates/";
        public static readonly string QsUpdateUrl = "https://salesapp-qs.example/app/updates/";

        public static readonly string LiveKwmWareUrl = "https://live.middleware.example/api/v1.php";
        public static readonly string TestKwmWareUrl = "https://middleware.example/api/v1.php";
        public static readonly string QsKwmWareUrl = "https://stage.middleware.example/api/v1.php";
        public static readonly string IndexName = "index.php";
        /// <summary>
        /// The base, update, installer and middleware URLs below must all point to the same
        /// environment as SystemType; switching environment means changing all five together.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable(BackendUrlVariable) ?? TestSystemUrl;

        /// <summary>
        /// When this environment variable is set, BaseUrl and UpdateUrl point at the backend it
        /// names (for instance a stand-in on this machine) instead of the constants.
        /// </summary>
        public const string BackendUrlVariable = "MISANOR_BACKEND_URL";

        public static readonly SystemType SystemType = SystemType.TestSystem;
        public static readonly string UpdateUrl = Environment.GetEnvironmentVariable(BackendUrlVariable) is string backendUrl
            ? backendUrl.TrimEnd('/') + "/app/updates/" : TestUpdateUrl;
        public static readonly string InstallerUrl = TestInstallerUri;
        public static readonly string KwmWareUrl = TestKwmWareUrl;
        public static readonly Severity LogVerbosity = Severity.Warning;
#if DEBUG
        public const DebugRelease DebugOrRelease = DebugRelease.Debug;
#else
        public const DebugRelease DebugOrRelease = DebugRelease.Release;
#endif
        /// <summary>
        /// Identifier that marks summer sale entries.
        /// </summary>
        public static readonly string SummerSaleId = "SV";
        public static readonly int LogDays = 7;

        public static readonly string SeminarFolderName = "Seminare";
        public static readonly string HolidayFolderName = "Urlaubsanträge";
        public static readonly string BonusAgreementsFolderName = "Bonusvereinbarungen";
        public static readonly string ResourcesFolderName = "Resources";
        public static readonly string ResourcesImagesFolderName = "images";
        public static readonly string ResourcesVideosFolderName = "videos";
        public static readonly string ResourcesPdfsFolderName = "pdfs";
        public static readonly string BillPdfFolderName = "billPdfs";
        public static readonly string PdfTronLicenseKey = "YOUR_PDFTRON_LICENSE_KEY";
        
        /// <summary>
        /// These strings are compared with error codes sent back by the server, so they must match
        /// the server's text exactly.
        /// </summary>
        public static readonly string MergeError = "error::merge";
        public static readonly string OrderIdErrorCode = "order_number_already_exists";
        public static readonly string InterestedPersonIdErrorCode = "interested_person_id_already_exists";
        public static readonly bool UnlockUsername = false;
        public static readonly bool LogStopWatches = false;
        public static readonly bool DoNotSendData = false;
        public static readonly bool UseCustomerManagementFilter = false;
        public static readonly bool DownloadPdfsInSync = true;
        /// <summary>
        /// The only mutable field here, so it can be changed at runtime unlike the readonly
        /// settings.
        /// </summary>
        public static bool DoUpdateBonusAgreement = false;

        public static readonly int PageEntries = 100;
        public static readonly int MaxAmount = 9999;
        public static readonly int MaxPdfDownloadTasks = 20;
        public static readonly int UpdateWarnDays = 1;
        /// <summary>
        /// Request timeout; RetryAfterTimeoutCount sets how many retries follow a timeout.
        /// </summary>
        public static readonly TimeSpan TimeoutValue = TimeSpan.FromSeconds(30);
        public static readonly int RetryAfterTimeoutCount = 2;
        public static readonly int RetryAfterMapRequest = 2;
        public static readonly string LocationString = "DE";
        /// <summary>
        /// Size limits for the database and for zip files; the unit is set wherever they are
        /// compared.
        /// </summary>
        public static readonly double MaxDbSize = 750;
        public static readonly double MaxZipSize = 50;
        public static readonly int MaxReceiptMonths = 3;

        public static readonly string SentryDsn = "https://YOUR_SENTRY_KEY@sentry.example/52";

    }
}

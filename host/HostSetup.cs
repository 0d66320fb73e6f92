// The platform's stand-in for 007 Setup (MvxWindowsSetup<Core.App>) and the MvvmCross UWP platform under it:
// builds the container in Setup's order, runs the core App's Initialize and starts the app.
// Left out, being Windows' only: Sentry and Serilog (App.xaml.cs, CreateLogFactory), PDFNet.Initialize (pdftron is
// not here), and the calendar and time picker components, which are UI controls used only by the UWP views.
using System;
using System.IO;
using System.Threading.Tasks;
using MisaNor.Core.Application;
using MisaNor.Core.Extensions;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Bonusvereinbarung;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.Database;
using MisaNor.Core.Services.Email;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Initialization;
using MisaNor.Core.Services.Logging;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Update;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Login;
using MisaNor.Host.Platform;
using MisaNor.Host.Services;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Configurations;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Types.DeviceInfo;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Prinonor.MvvmCross.Plugins.Popup;

namespace MisaNor.Host
{
    public class HostSetup
    {
        private readonly IApplicationConfiguration _appConfig;
        private readonly INetworkConnection _networkConnection;

        /// <summary>
        /// The network connection is this machine's unless another is given (a device that is
        /// offline, for instance).
        /// </summary>
        public HostSetup(string dataFolder, INetworkConnection networkConnection = null)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            _appConfig = new HostConfiguration(DataFolder);
            _networkConnection = networkConnection ?? new HostNetworkConnection();
        }

        /// <summary>
        /// Where the databases and files are kept; the UWP app's local folder.
        /// </summary>
        public string DataFolder { get; }

        public MvxIoCProvider IoCProvider { get; private set; }

        public MvxNavigationService NavigationService { get; private set; }

        public ConsolePopupCreator PopupCreator { get; private set; }

        /// <summary>
        /// What the platform does before the app starts: a fresh container with the platform's own
        /// services, InitializeFirstChance, the core App's Initialize, InitializeLastChance.
        /// </summary>
        public void Initialize()
        {
            Directory.CreateDirectory(DataFolder);

            IoCProvider = MvxIoCProvider.Initialize();
            NavigationService = new MvxNavigationService();
            NavigationService.AfterNavigate += (sender, args) => Console.WriteLine(Describe(args.ViewModel));
            IoCProvider.RegisterSingleton<IMvxNavigationService>(NavigationService);
            IoCProvider.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(NavigationService));
            // IMvxMainThreadAsyncDispatcher is left out: only Setup's calendar and time picker use it.

            InitializeFirstChance();
            CreateApp().Initialize();
            InitializeLastChance();
        }

        /// <summary>
        /// Runs the app start that the core App registered (the login screen).
        /// </summary>
        public Task StartAsync()
        {
            return IoCProvider.Resolve<IMvxAppStart>().StartAsync();
        }

        /// <summary>
        /// "Shown: LoginViewModel (user name: …)" for the login screen, else the view model's name.
        /// </summary>
        public static string Describe(IMvxViewModel viewModel)
        {
            var text = $"Shown: {viewModel.GetType().Name}";
            return viewModel is LoginViewModel login ? $"{text} (user name: {login.UserName})" : text;
        }

        private IMvxApplication CreateApp()
        {
            return new Core.App();
        }

        private void InitializeFirstChance()
        {
            // The configuration comes before the database service, which takes it from the container.
            IoCProvider.RegisterSingleton(_appConfig);
            IoCProvider.RegisterSingleton<IDatabaseConfiguration>(_appConfig);

            var dbConnectionService = IoCProvider.IoCConstruct<DatabaseConnectionService>();
            IoCProvider.RegisterSingleton<IDatabaseConnectionService>(dbConnectionService);
        }

        /// <summary>
        /// Setup.InitializeLastChance in its order; these registrations replace the core App's.
        /// </summary>
        private void InitializeLastChance()
        {
            var ioc = IoCProvider;
            ioc.ConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            var systemService = new HostSystemService();
            ioc.RegisterSingleton<ISystemService>(systemService);

            ConnectionExtensions.AlwaysDirty = true;

            PopupCreator = new ConsolePopupCreator();
            ioc.RegisterSingleton<IPopupCreator>(PopupCreator);

            var networkConnection = _networkConnection;
            ioc.RegisterSingleton<INetworkConnection>(networkConnection);

            var deviceInfo = new HostDeviceInfoProvider();
            ioc.RegisterSingleton<IDeviceInfoProvider>(deviceInfo);

            ioc.RegisterSingleton<IWebRequestService>(new HostWebRequestService());

            var dbConnectionService = ioc.Resolve<IDatabaseConnectionService>();

            var initializationService = new InitializationService(dbConnectionService, _appConfig);
            ioc.RegisterSingleton<IInitializationService>(initializationService);

            ioc.LazyConstructAndRegisterSingleton<IPersistenceService, PersistenceService>();
            var persistenceService = ioc.Resolve<IPersistenceService>();
            var networkConnectionService = ioc.Resolve<INetworkConnection>();

            ioc.RegisterSingleton<IArticleMediaService>(new HostArticleMediaService(DataFolder, dbConnectionService, networkConnection));
            ioc.LazyConstructAndRegisterSingleton<ISynchronizationService, SynchronizationService>();
            var synchronizationService = ioc.Resolve<ISynchronizationService>();

            var userService = new HostUserService(dbConnectionService, synchronizationService, persistenceService, initializationService, networkConnectionService);
            ioc.RegisterSingleton<IUserService>(userService);

            var messenger = ioc.Resolve<IMvxMessenger>();
            var indicationService = ioc.Resolve<IUserIndicationService>();
            var customerConditionService = ioc.Resolve<ICustomerConditionService>();
            var articleService = ioc.Resolve<IArticleService>();
            var webRequestService = ioc.Resolve<IWebRequestService>();
            var exceptionService = ioc.Resolve<IExceptionService>();

            // One stand-in plays LoggingService, StoreEmailService, UploadService, FixingDatabaseService,
            // HolidayCsvExportService and OpenWebUIService; HostPdfService plays StorePdfService.
            var windowsOnly = new WindowsOnlyServices();
            IPdfService pdfService = new HostPdfService(DataFolder, userService, networkConnection);
            ioc.RegisterSingleton<ILoggingService>(windowsOnly);
            ioc.RegisterSingleton<IPdfService>(pdfService);
            ioc.RegisterSingleton<IEmailService>(windowsOnly);

            ioc.RegisterSingleton<IBonusAgreementService>(new HostBonusAgreementService(DataFolder, pdfService, userService, dbConnectionService));
            ioc.RegisterSingleton<IHolidayService>(new HostHolidayService(DataFolder, dbConnectionService, userService, synchronizationService, indicationService, pdfService, exceptionService));
            ioc.RegisterSingleton<IBillPdfService>(new HostBillPdfService(DataFolder, dbConnectionService, messenger, networkConnectionService, webRequestService, userService, pdfService));
            ioc.RegisterSingleton<IUpdateService>(new HostUpdateService(dbConnectionService, deviceInfo, PopupCreator, networkConnection, indicationService));
            ioc.RegisterSingleton<ISeminarService>(new HostSeminarService(DataFolder, dbConnectionService, customerConditionService, articleService, userService, pdfService));
            ioc.RegisterSingleton<IUploadService>(windowsOnly);
            ioc.RegisterSingleton<IFixingDatabaseService>(windowsOnly);
            ioc.RegisterSingleton<IHolidayCsvExportService>(windowsOnly);
            ioc.RegisterSingleton<IOpenWebUIService>(windowsOnly);
        }
    }
}

/*
 * Prepares the MvvmCross UWP app in two phases. In the first phase it sets up Serilog, registers
 * the shared application configuration and builds the database connection service before the base
 * setup runs. In the last phase it creates the platform services and registers them as IoC
 * singletons. Most are built by hand from locals or resolved instances, so a service can only be
 * constructed after everything it takes is registered. The calendar and time picker are built on
 * the main thread because they read XAML application resources.
 */
using System.Collections.Generic;
using System.Reflection;
using MisaNor.UWP.Application;
using MisaNor.UWP.Services.System;
using MisaNor.Core.Services.System;
using MisaNor.Core.Application;
using MisaNor.Core.Services.Logging;
using MisaNor.UWP.Services.Logging;
using MisaNor.UWP.Services;
using MisaNor.Core.Services;
using MisaNor.UWP.Services.Users;
using MisaNor.Core.Services.Users;
using MisaNor.UWP.Services.ArticleMedia;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Bonusvereinbarung;
using MisaNor.UWP.Services.Bonusvereinbarung;
using MisaNor.UWP.Services.Orders;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Update;
using MisaNor.Core.Services.Initialization;
using MisaNor.Core.Services.Holidays;
using MisaNor.UWP.Services.Holidays;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.UWP.Services.Update;
using MisaNor.UWP.Services.Seminars;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Synchronization;
using MisaNor.UWP.Services.Email;
using MisaNor.Core.Services.Email;
using MisaNor.UWP.Calendar;
using MisaNor.Core.Calendar;
using MisaNor.UWP.TimePicker;
using MisaNor.Core.TimePicker;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Rest;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Prinonor.Common.MvvmCross.UWP.Providers;
using Prinonor.Common.Types.DeviceInfo;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Platforms.Uap.Core;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Windows.Storage;
using Windows.UI;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using pdftron;
using WinRTXaml = Windows.UI.Xaml;
using MisaNor.Core.Extensions;
using MisaNor.Core.Services.Database;
using Prinonor.MvvmCross.Plugins.NetworkConnection.UWP;
using Prinonor.Mvvmcross.Plugins.Popup.UWP;
using Prinonor.Common.MvvmCross.UWP;
using MisaNor.Core;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Configurations;
using MisaNor.UWP.Services.Rest;
using MisaNor.UWP.Services.Database;

namespace MisaNor.UWP 
{
    public class Setup : MvxWindowsSetup<Core.App>
    {
        /// <summary>
        /// One instance, built from the app's local folder path, is registered as
        /// IApplicationConfiguration and as IDatabaseConfiguration, and is passed to
        /// InitializationService, so all of these share the same configuration object.
        /// </summary>
        private readonly IApplicationConfiguration _appConfig = new ApplicationConfiguration(ApplicationData.Current.LocalFolder.Path);

        public Setup()
        {

        }

        /// <summary>
        /// Create App
        /// </summary>
        /// <param name="iocProvider">IocProvider</param>
        /// <returns>App</returns>
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider)
        {
            // The iocProvider argument is not used; the core App is created directly.
            return new Core.App();
        }

        /// <summary>
        /// Create a Log factory, required for Serilog
        /// </summary>
        /// <returns>Logger Factory</returns>
        protected override ILoggerFactory CreateLogFactory()
        {
            // Serilog's static logging object should be initialized, not the logger factory's.
#pragma warning disable Serilog004 // Constant MessageTemplate verifier
            Serilog.Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().CreateLogger();
#pragma warning restore Serilog004 // Constant MessageTemplate verifier

            // The static Serilog.Log.Logger is assigned first with a Verbose minimum level so no
            // level is filtered out; the factory created without a logger argument writes through
            // that static logger.
            return new SerilogLoggerFactory();
        }

        /// <summary>
        /// Create log provider, required for Serilog
        /// </summary>
        /// <returns>Log Provider</returns>
        protected override ILoggerProvider CreateLogProvider()
        {
            // Like the factory, the provider gets no logger of its own and relies on the static
            // Serilog logger set in CreateLogFactory.
            return new SerilogLoggerProvider();
        }

        /// <summary>
        /// Code to be run first in construction
        /// </summary>
        /// <param name="iocProvider">IocProvider</param>
        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            // Configuration must be registered before the database service is constructed, because
            // IoCConstruct fills that service's constructor from the container.
            InitializeApplicationConfiguration();
            InitializeDatabase();

            // The base first-chance setup runs only after both registrations, so both are already
            // resolvable during the rest of setup.
            base.InitializeFirstChance(iocProvider);
        }

        /// <summary>
        /// Code to be run last in construction
        /// </summary>
        /// <param name="iocProvider">IocProvider</param>
        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            // The base last-chance setup runs first; everything after it registers or resolves
            // services in an order where each dependency is already present.
            base.InitializeLastChance(iocProvider);

            // The messenger is registered here because it is resolved later in this method and
            // handed to StoreBillPdfService.
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            var systemService = new StoreSystemService();
            // The local systemService is kept so the same instance can be passed to UploadService
            // near the end.
            Mvx.IoCProvider.RegisterSingleton<ISystemService>(systemService);

            // init Extensions
            ConnectionExtensions.AlwaysDirty = true;

            // pdftron 
            PDFNet.Initialize(GlobalConstants.PdfTronLicenseKey);

            // init popup view service - to show popups.
            var popupCreator = new PopupCreator();
            // The popupCreator local is reused for the update and CSV export services instead of
            // being resolved again.
            Mvx.IoCProvider.RegisterSingleton<IPopupCreator>(popupCreator);

            // init network connection service - to check internet connection
            var networkConnection = new NetworkConnection();
            // Resolving INetworkConnection later returns this same instance, so networkConnection
            // and networkConnectionService refer to one object.
            Mvx.IoCProvider.RegisterSingleton<INetworkConnection>(networkConnection);

            // init device info provider - to get app version and device info
            var deviceInfo = new DeviceInfoProvider();
            // deviceInfo is kept as a local for StoreUpdateService.
            Mvx.IoCProvider.RegisterSingleton<IDeviceInfoProvider>(deviceInfo);

            // init WebRequest service - to check web access
            var webRequestService = new StoreWebRequestService();
            Mvx.IoCProvider.RegisterSingleton<IWebRequestService>(webRequestService);

            // init calendar and time picker on the main thread
            var dispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
            // The returned tasks are not awaited, so ICalendarComponent and ITimePicker may not be
            // registered yet when this method returns. Code that resolves them has to run after
            // the main-thread work completes.
            dispatcher.ExecuteOnMainThreadAsync(() => InitCalendar());
            dispatcher.ExecuteOnMainThreadAsync(() => InitTimePicker());

            // Returns the instance registered by InitializeDatabase during the first-chance phase.
            var dbConnectionService = Mvx.IoCProvider.Resolve<IDatabaseConnectionService>();

            // Takes the same _appConfig instance that is registered in the container.
            var initializationService = new InitializationService(dbConnectionService, _appConfig);
            Mvx.IoCProvider.RegisterSingleton<IInitializationService>(initializationService);

            // init persistence service - to save in files
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPersistenceService, PersistenceService>();

            // The lazy registration only builds PersistenceService on first resolve, so this call
            // constructs it now and resolves its constructor dependencies from the container at
            // this point.
            var persistenceService = Mvx.IoCProvider.Resolve<IPersistenceService>();
            var networkConnectionService = Mvx.IoCProvider.Resolve<INetworkConnection>();

            // init article media service, used for downloading articlemedia
            var articleMediaService = new StoreArticleMediaService(dbConnectionService, networkConnection);
            // Receives the networkConnection local, which is the same object as the resolved
            // networkConnectionService.
            Mvx.IoCProvider.RegisterSingleton<IArticleMediaService>(articleMediaService);
            // init synchronization service, used to synchronize with the customer service
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISynchronizationService, SynchronizationService>();

            // Resolving here forces the lazily registered SynchronizationService to be built, so
            // its dependencies must already be registered.
            var aSynchronizationService = Mvx.IoCProvider.Resolve<ISynchronizationService>();

            // init user service - to get user details, login, logout and refresh tokens
            var userService = new StoreUserService(dbConnectionService, aSynchronizationService, persistenceService, initializationService, networkConnectionService);
            // The user service is registered before any service that depends on it is built; the
            // later constructors receive the local instance directly.
            Mvx.IoCProvider.RegisterSingleton<IUserService>(userService);

            // get services before and register after
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // These interfaces are resolved but not registered in this method, so they must be
            // registered before this point; otherwise Resolve throws.
            var indicationService = Mvx.IoCProvider.Resolve<Core.Services.Users.IUserIndicationService>();
            var customerConditionService = Mvx.IoCProvider.Resolve<ICustomerConditionService>();
            var articleService = Mvx.IoCProvider.Resolve<IArticleService>();
            var webRequService = Mvx.IoCProvider.Resolve<IWebRequestService>();
            var eHS = Mvx.IoCProvider.Resolve<IExceptionService>();

            // init pdf service - to generate a pdf
            var pdfService = new StorePdfService(userService, networkConnectionService, eHS);
            // The customer service is only resolved here for StoreEmailService.
            var customerService = Mvx.IoCProvider.Resolve<ICustomerService>();
            // The logging service shares the database connection, user service and exception
            // service with the other services.
            var loggingService = new LoggingService(dbConnectionService, userService, eHS);
            Mvx.IoCProvider.RegisterSingleton<ILoggingService>(loggingService);
            // The pdfService instance is created above and registered only here, after the logging
            // service; later constructors receive this local rather than resolving it.
            Mvx.IoCProvider.RegisterSingleton<IPdfService>(pdfService);

            // init email service - to attach the pdf to emails
            Mvx.IoCProvider.RegisterSingleton<IEmailService>(new StoreEmailService(userService, customerService));

            // init bonusagreement service
            Mvx.IoCProvider.RegisterSingleton<IBonusAgreementService>(new StoreBonusagreementService(pdfService, userService, dbConnectionService));
            // init holiday service
            Mvx.IoCProvider.RegisterSingleton<Core.Services.Holidays.IHolidayService>(new StoreHolidayService(dbConnectionService, userService, aSynchronizationService, indicationService, pdfService, eHS));


            // init bill pdf service - to generate billpdfs
            Mvx.IoCProvider.RegisterSingleton<IBillPdfService>(new StoreBillPdfService(dbConnectionService, messenger, networkConnectionService, webRequService, userService, pdfService));

            // init update service
            Mvx.IoCProvider.RegisterSingleton<IUpdateService>(new StoreUpdateService(dbConnectionService, deviceInfo, popupCreator, networkConnection, indicationService));

            // init seminar service
            Mvx.IoCProvider.RegisterSingleton<ISeminarService>(new StoreSeminarService(dbConnectionService, customerConditionService, articleService, userService, pdfService));

            // init upload service - to upload DB Files
            Mvx.IoCProvider.RegisterSingleton<IUploadService>(new UploadService(userService, systemService));

            // init fixing databaseservice - to move all unwanted Database changes to a safe place, as we are not sure, the way is the good way
            Mvx.IoCProvider.RegisterSingleton<IFixingDatabaseService>(new FixingDatabaseService());

            // init csv export service - to export holidays
            Mvx.IoCProvider.RegisterSingleton<IHolidayCsvExportService>(new HolidayCsvExportService(networkConnectionService, popupCreator, userService));

            // The final registration; the service has no constructor dependencies.
            Mvx.IoCProvider.RegisterSingleton<IOpenWebUIService>(new OpenWebUIService());
        }

        /// <summary>
        /// Creates the database service and register it to ioc
        /// </summary>
        private void InitializeDatabase()
        {
            // IoCConstruct builds the object by resolving its constructor parameters but does not
            // register it; the next line registers it so every later resolve returns this single
            // instance.
            var dbConnectionService = Mvx.IoCProvider.IoCConstruct<DatabaseConnectionService>();
            Mvx.IoCProvider.RegisterSingleton<IDatabaseConnectionService>(dbConnectionService);
        }

        public override IEnumerable<Assembly> GetViewAssemblies()
        {
            // Defers to the base to find view assemblies.
            return base.GetViewAssemblies();
        }

        public override IEnumerable<Assembly> GetViewModelAssemblies()
        {
            // Defers to the base to find view model assemblies.
            return base.GetViewModelAssemblies();
        }

        /// <summary>
        /// Initialize Calendar
        /// </summary>
        private void InitCalendar()
        {
            var storeCalendarComponent = new StoreCalendarComponent();
            // Reads the colors from the XAML application resources, which is why this runs through
            // the main-thread dispatcher. The cast throws if the key is missing or the value is
            // not a Windows.UI.Color.
            var prineroRed = ((Windows.UI.Color)WinRTXaml.Application.Current.Resources["PrineroRedBase"]);
            var prineroLightRed = ((Windows.UI.Color)WinRTXaml.Application.Current.Resources["LightPrineroRedBase"]);

            // Copies the channels one by one into a System.Drawing.Color, keeping alpha; for
            // example A=255, R=200, G=0, B=0 gives the same ARGB value.
            var alacinaBaseColor = System.Drawing.Color.FromArgb(prineroRed.A, prineroRed.R, prineroRed.G, prineroRed.B);
            var prineroLightRedColor = System.Drawing.Color.FromArgb(prineroLightRed.A, prineroLightRed.R, prineroLightRed.G, prineroLightRed.B);

            storeCalendarComponent.Colors.DayHeaderBackgroundColor = alacinaBaseColor;
            // The three-argument FromArgb sets alpha to 255, giving opaque white.
            storeCalendarComponent.Colors.DayHeaderTextColor = System.Drawing.Color.FromArgb(255, 255, 255); // White
            storeCalendarComponent.Colors.TodayTextColor = alacinaBaseColor;
            storeCalendarComponent.Colors.LoadingIndicatorColor = alacinaBaseColor;
            storeCalendarComponent.Colors.SelectedDateBackgroundColor = prineroLightRedColor;
            // The component is set to close when its value changes.
            storeCalendarComponent.CloseWhenValueChanges = true;
            storeCalendarComponent.LivingMonths = 120;
            storeCalendarComponent.ItemsPerSummary = 3;
            storeCalendarComponent.FillWithEmptyElements = true;
            storeCalendarComponent.LazyLoading = true;
            // The flags are combined with a bitwise OR, so the calendar is docked both left and
            // right.
            storeCalendarComponent.DockedOptions = Core.Calendar.Models.DockedOptions.DockedLeft | Core.Calendar.Models.DockedOptions.DockedRight;

            // The registration happens only when this main-thread callback runs, not during
            // InitializeLastChance itself.
            Mvx.IoCProvider.RegisterSingleton<ICalendarComponent>(storeCalendarComponent);
        }

        /// <summary>
        /// Initialize TimePicker
        /// </summary>
        private void InitTimePicker()
        {
            var storeTimePickerComponent = new StoreTimePickerComponent();
            // Reads the same resource key as the calendar, with the same cast rules and the same
            // need for the main thread.
            var prineroRed = ((Windows.UI.Color)WinRTXaml.Application.Current.Resources["PrineroRedBase"]);

            var alacinaBaseColor = System.Drawing.Color.FromArgb(prineroRed.A, prineroRed.R, prineroRed.G, prineroRed.B);

            storeTimePickerComponent.Colors.HeaderBackgroundColor = alacinaBaseColor;
            storeTimePickerComponent.Colors.OkBtnBackgroundColor = alacinaBaseColor;
            // The three-argument FromArgb gives opaque white for the OK button text.
            storeTimePickerComponent.Colors.OkBtnTextColor = System.Drawing.Color.FromArgb(255, 255, 255);
            storeTimePickerComponent.ShowSeconds = false;
            // The flags are combined with a bitwise OR, so the picker is docked top and bottom;
            // seconds are not shown.
            storeTimePickerComponent.DockedOptions = Core.TimePicker.Models.DockedOptions.DockedTop | Core.TimePicker.Models.DockedOptions.DockedBottom;

            // As with the calendar, ITimePicker becomes resolvable only after this dispatched
            // callback has run.
            Mvx.IoCProvider.RegisterSingleton<ITimePicker>(storeTimePickerComponent);
        }

        /// <summary>
        /// Initialize the ApplicationConfiguration to the iocContainer
        /// </summary>
        private void InitializeApplicationConfiguration()
        {
            // The generic type is inferred from the field, so this registers the instance as
            // IApplicationConfiguration.
            Mvx.IoCProvider.RegisterSingleton(_appConfig);

            // The cast requires the concrete ApplicationConfiguration to implement
            // IDatabaseConfiguration; otherwise it throws InvalidCastException during first-chance
            // setup.
            Mvx.IoCProvider.RegisterSingleton<IDatabaseConfiguration>((IDatabaseConfiguration)_appConfig);
        }
    }
}

/*
 * Backs the settings screen. It shows the app version, the database schema version and the last
 * known newest version, searches for updates, sends the database, clears persisted sales
 * statistics data, stores the data sync view mode and runs debug checks of sales statistics. The
 * constructor stores the services, enables the buttons, starts LoadSettings and then LoadVersions.
 * The loaded UserSettings object in _settings is shared state: the NewestVersion and sync mode
 * setters write into it, and DoGoBackCommand saves it before leaving the view. The static
 * IsVisible flag follows BecameVisible and BecameInvisible across all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Logging;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Update;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Types.DeviceInfo;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Users
{
    public class UserSettingsViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// Text shown when the schema manager or the saved settings are not available.
        /// </summary>
        private const string ErrorMessage = "Konnte nicht ermittelt werden";

        private string _appVersion;
        private string _databaseScheme;
        private string _newestVersion;
        private bool _isAdmin;
        private bool _searchVersionAllowed;
        private bool _sendDbAllowed;
        private bool _simpleDataSyncViewChecked;
        private bool _extendedDataSyncViewChecked;
        private bool _clearPersistEnabled;
        /// <summary>
        /// Null until LoadSettings has finished, or for good when user data is incomplete; every
        /// setter that writes into it checks for null first.
        /// </summary>
        private UserSettings _settings;

        private readonly IDatabaseConnectionService _connectionService;
        private readonly IDeviceInfoProvider _provider;
        private readonly IUpdateService _updateService;
        private readonly INetworkConnection _networkConnection;
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// This field and the next are resolved from the IoC container in the constructor, not
        /// injected; they are used only by the clear and debug features.
        /// </summary>
        private readonly IDebugSalesStatisticsService _debugSalesStatisticsService;
        private readonly ISalesStatisticsService _salesStatisticsService;


        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                _appVersion = value;
                RaisePropertyChanged(() => AppVersion);
            }
        }

        public string DatabaseScheme
        {
            get { return _databaseScheme; }
            set
            {
                _databaseScheme = value;
                RaisePropertyChanged(() => DatabaseScheme);
            }
        }

        public string NewestVersion
        {
            get
            {
                // Reading while offline returns the offline text instead of the stored value; the
                // stored value comes back as soon as the connection returns.
                return _networkConnection.IsConnectedToNetwork() ? _newestVersion : "Keine Internetverbindung";
            }
            set
            {
                _newestVersion = value;
                // Mirrors the value into the settings so it is persisted when DoGoBackCommand
                // saves them.
                if (_settings != null)
                {
                    _settings.LastVersionCheck = value;
                }
                RaisePropertyChanged(() => NewestVersion);
            }
        }

        public bool IsAdmin
        {
            get => _isAdmin;
            set
            {
                _isAdmin = value;
                RaisePropertyChanged(() => IsAdmin);
            }
        } 

		public bool SearchVersionAllowed
		{
			// The stored flag is combined with the live network state on every read, so while
			// offline the search is disabled even if the flag is true.
			get => _searchVersionAllowed && _networkConnection.IsConnectedToNetwork();
			set
			{
				_searchVersionAllowed = value;
				RaisePropertyChanged(() => SearchVersionAllowed);
			}
		}

		public bool SendDbAllowed
		{
			get => _sendDbAllowed;
			set
			{
				_sendDbAllowed = value;
				RaisePropertyChanged(() => SendDbAllowed);
			}
		}

        public bool SimpleDataSyncViewChecked
        {
            get => _simpleDataSyncViewChecked;
            set
            {
                _simpleDataSyncViewChecked = value;
                // Only a checked option writes the mode, so unchecking an option never changes the
                // settings. Example: choosing Extended sets Extended here, while the Simple setter
                // receives false and leaves the mode alone.
                if (_settings != null & value)
                {
                    _settings.DataSyncViewMode = DataSyncViewModes.Simple;
                }
                RaisePropertyChanged(() => SimpleDataSyncViewChecked);
            }
        }

        public bool ExtendedDataSyncViewChecked
        {
            get => _extendedDataSyncViewChecked;
            set
            {
                _extendedDataSyncViewChecked = value;
                if (_settings != null & value)
                {
                    _settings.DataSyncViewMode = DataSyncViewModes.Extended;
                }
                RaisePropertyChanged(() => ExtendedDataSyncViewChecked);
            }
        }

        public bool ClearPersistEnabled
        {
            get { return _clearPersistEnabled; }
            set { SetProperty(ref _clearPersistEnabled, value); }
        }

		/// <summary>
		/// Static, so it is shared by all instances; BecameVisible sets it and BecameInvisible
		/// clears it.
		/// </summary>
		public static bool IsVisible { get; set; }

        #region DebugInformationPart

		/// <summary>
		/// Constant true, so the DebugVisible guards in DebugStartCalcAsync and DoDebugSalesStats
		/// never return early, and the constructor always resolves the two statistics services.
		/// </summary>
		public bool DebugVisible => true;

        private string _debugCustomerNumbers;
        public string DebugCustomerNumbers
        {
            get { return _debugCustomerNumbers; }
            set
            {
                _debugCustomerNumbers = value;
                
                RaisePropertyChanged(() => DebugCustomerNumbers);
                // The title text counts lines in this value, so it has to be refreshed together
                // with it.
                RaisePropertyChanged(() => DebugCustomerNumbersTitle);
            }
        }

        private string _debugExpectValues;
        public string DebugExpectValues
        {
            get { return _debugExpectValues; }
            set
            {
                _debugExpectValues = value;

                RaisePropertyChanged(() => DebugExpectValues);
                RaisePropertyChanged(() => DebugExpectValuesTitle);
            }
        }

        private string _debugYear;

        public string DebugYear
        {
            get { return _debugYear; }
            set
            {
                _debugYear = value;

                RaisePropertyChanged(() => DebugYear);
            }
        }

        private string _debugDistrict;

        public string DebugDistrict
        {
            get { return _debugDistrict; }
            set
            {
                _debugDistrict = value;

                RaisePropertyChanged(() => DebugDistrict);
            }
        }

        private List<string> _debugResult;

        public List<string> DebugResult
        {
            get { return _debugResult; }
            set
            {
                _debugResult = value;

                RaisePropertyChanged(() => DebugResult);
            }
        }

        /// <summary>
        /// Counts raw lines, blank ones included, and null counts as 0. Example: "a\n\nb" gives a
        /// count of 3, although DebugStartCalcAsync uses only 2 entries.
        /// </summary>
        public string DebugExpectValuesTitle => $"Erwartete Werte ({DebugExpectValues?.Split('\n').Length ?? 0})";
        public string DebugCustomerNumbersTitle => $"Kundennummern ({DebugCustomerNumbers?.Split('\n').Length ?? 0})";

        private MvxCommand _debugStartCalcCommand;
        /// <summary>
        /// The command is created on first access and cached in the field, so bindings always get
        /// the same instance.
        /// </summary>
        public ICommand DebugStartCalcCommand => _debugStartCalcCommand = _debugStartCalcCommand ?? new MvxCommand(DebugStartCalc);

        private string _debugCustomerYear;
        public string DebugCustomerYear
        {
            get => _debugCustomerYear;
            set => this.SetProperty(ref _debugCustomerYear, value);
        }

        private bool _debugIncludeEmptyValues;
        public bool DebugIncludeEmptyValues
        {
            get => _debugIncludeEmptyValues;
            set => this.SetProperty(ref _debugIncludeEmptyValues, value);
        }


        #endregion DebugInformationParts

        private IMvxCommand _searchVersionCommand;
        public IMvxCommand SearchVersionCommand => _searchVersionCommand = _searchVersionCommand ?? new MvxCommand(SearchVersion);
        /// <summary>
        /// MvxCommand needs a synchronous action, so the task is started and not awaited.
        /// </summary>
        private void SearchVersion() => SearchVersionAsync().FireAndForget();

        private async Task SearchVersionAsync()
        {
            // Sending the database is blocked while the version search runs, and it is released
            // again afterwards.
            SendDbAllowed = false;
            string newestVersion = await _updateService.GetLastVersionString();
            // When the service returns null, the previous check result is kept: the setter writes
            // LastVersionCheck back unchanged.
            NewestVersion = newestVersion ?? _settings.LastVersionCheck;
            await _updateService.CheckIfUpdateAvailable(true);
            SendDbAllowed = true;
        }

        private IMvxCommand _sendDbCommand;
        public IMvxCommand SendDbCommand => _sendDbCommand = _sendDbCommand ?? new MvxCommand(AskIfSendDb);

        private MvxCommand _clearPersistCommand;
        public ICommand ClearPersistCommand => _clearPersistCommand = _clearPersistCommand ?? new MvxCommand(ClearPersist);
        private void ClearPersist() => ClearPersistAsync().FireAndForget();

        private async Task ClearPersistAsync()
        {
            try
            {
                // Disables the button and shows the blocking loading indicator while the persisted
                // data is cleared.
                ClearPersistEnabled = false;
                IsMandatoryLoading = true;
                await _salesStatisticsService.ClearPersistData();
                ClearPersistEnabled = true;
                IsMandatoryLoading = false;
            }
            catch (Exception e)
            {
                // On failure the error is logged and both flags are restored, so the screen does
                // not stay locked.
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                IsMandatoryLoading = false;
                ClearPersistEnabled = true;
            }
        }
        private void AskIfSendDb()
        {
            // Checks run in order: no network shows an error, a network connection that is not
            // Wi-Fi shows a second error, and otherwise a confirmation popup opens with SendDb as
            // the confirm action and no cancel action.
            if (!_networkConnection.IsConnectedToNetwork())
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Damit die Datenbank gesendet werden kann, muss eine Internetverbindung vorliegen."));
            }
            else if (!_networkConnection.IsConnectedViaWifi())
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Damit die Datenbank gesendet werden kann, sollte eine Wlan- oder Lan-Verbindung vorliegen."));
            }
            else
                PopupCreator.ShowSimplePopup(new PopupOptions("Hinweis",
                    "Wenn Sie fortfahren wird der momentane Zustand der Datenbank an den Entwickler gesendet. Dieser Vorgang kann einige Minuten dauern. Fortfahren?",
                    "Ja, Datenbank senden",
                    "Nein, Datenbank nicht senden",
                    SendDb,
                    null));
        }

        /// <summary>
        /// Runs as the popup's confirm callback; the loading indicator is cleared whether or not
        /// the send succeeded.
        /// </summary>
        private async void SendDb()
        {
            IsMandatoryLoading = true;
            LoadingMessage = "Datenbank wird gesendet";
            bool success = await _loggingService.SendDb();
            if (!success)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Datenbank konnte nicht gesendet werden. Bitte versuchen Sie es später erneut."));
            }
            IsMandatoryLoading = false;
        }

        /// <summary>
        /// UserSettingsViewModel Konstruktor
        /// </summary>
        /// <param name="connectionService">Wird gebraucht, um das Schema zu bekommen</param>
        /// <param name="popupCreator">Vom Basecontroller benötigt wegen Errorhandling</param>
        /// <param name="provider">Liefert die App-Version</param>
        /// <param name="updateService">Sucht nach einem Update auf der Webseite</param>
        /// <param name="networkConnection">Überprüft die Internetverbindung</param>
        /// <param name="userService">Benötigt das verwendete sqlite3-Schema</param>
        /// <param name="loggingService"> Sends databaseInformation </param>
        /// <param name="navigationService"></param>
        public UserSettingsViewModel(IDatabaseConnectionService connectionService,
                                    IPopupCreator popupCreator,
                                    IDeviceInfoProvider provider,
                                    IUpdateService updateService,
                                    INetworkConnection networkConnection,
                                    IUserService userService,
                                    ILoggingService loggingService,
                                    IMvxNavigationService navigationService)
                                    : base(popupCreator, userService, navigationService)
        {
            _connectionService = connectionService;
            _provider = provider;
            _updateService = updateService;
            _networkConnection = networkConnection;
            _loggingService = loggingService;

            Title = "Einstellungen";

            // The buttons start out enabled; LoadSettings sets SearchVersionAllowed and
            // SendDbAllowed to true again once the settings have loaded.
            SearchVersionAllowed = true;
            SendDbAllowed = true;
            ClearPersistEnabled = true;
            // LoadSettings is async void and returns at its first await; it shows the last version
            // check itself once the settings have loaded.
            LoadSettings();
            LoadVersions();
            if (DebugVisible)
            {
#pragma warning disable IDE0059 // Unnötige Zuweisung eines Werts.
                _salesStatisticsService =  Mvx.IoCProvider.Resolve<ISalesStatisticsService>();
                _debugSalesStatisticsService = Mvx.IoCProvider.Resolve<IDebugSalesStatisticsService>();
#pragma warning restore IDE0059 // Unnötige Zuweisung eines Werts.
            }
        }

        /// <summary>
        /// Lädt die App- und Datenbank-Version
        /// </summary>
        /// <returns>Task</returns>
        private void LoadVersions()
        {
            // May return null; the schema text then falls back to ErrorMessage.
            ISchemaManager currentSchemaManager = _connectionService.GetSchemaManager();

            AppVersion = _provider.Version.ToString();
            DatabaseScheme = currentSchemaManager != null ? currentSchemaManager.TargetSchemaVersion.ToString() : ErrorMessage;

            // If the settings have not loaded yet, the error text is shown until LoadSettings
            // overwrites it with LastVersionCheck.
            NewestVersion = _settings != null ? _settings.LastVersionCheck : ErrorMessage;
        }

        /// <summary>
        /// Lädt die gespeicherten Einstellungen
        /// </summary>
        /// <returns>Task</returns>
        private async void LoadSettings()
        {
            // With incomplete user data nothing is loaded, so _settings stays null;
            // DoGoBackCommand skips saving under the same condition.
            if (IncompleteUserData)
                return;

            // Settings sind nicht offlinefähig
            IsAdmin = UserService.CurrentUser != null && UserService.CurrentUserIsAdmin;

            IsLoading = true;
            LoadingMessage = "Einstellungen werden geladen...";

            // Loading is asynchronous, so the assignments below run only after the settings have
            // arrived.
            _settings = await UserService.LoadSettings();
            NewestVersion = _settings.LastVersionCheck;

            // At most one option ends up checked; a mode other than Simple or Extended leaves both
            // unchecked.
            SimpleDataSyncViewChecked = _settings.DataSyncViewMode == DataSyncViewModes.Simple;
            ExtendedDataSyncViewChecked = _settings.DataSyncViewMode == DataSyncViewModes.Extended;

            //Die nächste Versionssuche soll wieder genutzt werden können
            SearchVersionAllowed = true;
            SendDbAllowed = true;
            IsLoading = false;
        }

        /// <summary>
        /// Geht eine Seite zurück und speichert die Einstellungen
        /// </summary>
        protected override async void DoGoBackCommand()
        {
            // The save is awaited so that it finishes before the base class navigates back.
            if (!IncompleteUserData)
                await UserService.SaveSettings(_settings);

            base.DoGoBackCommand();
        }

        /// <summary>
        /// Becomes visible.
        /// </summary>
        /// <param name="state">Übergabeparameter für den 
        /// ViewModel, welcher die entsprechende View gerade anzeigt (z.B. Eingabeparameter)</param>
        public override void BecameVisible(object state = null)
        {
            base.BecameVisible(state);
            IsVisible = true;
            // Offers any pending update message each time the view appears, without waiting for
            // it.
            _updateService.ShowPendingUpdateMessage().FireAndForget();
        }

        /// <summary>
        /// Becomes invisible
        /// </summary>
        /// <param name="state">Übergabeparameter für den 
        /// ViewModel, welcher die entsprechende View gerade anzeigt (z.B. Eingabeparameter)</param>
        public override void BecameInvisible(object state = null)
        {
            base.BecameInvisible(state);
            IsVisible = false;
        }

        private void DebugStartCalc() => DebugStartCalcAsync().FireAndForget();

        private async Task DebugStartCalcAsync()
        {
            if (!DebugVisible)
            {
                Logger.Warning("DebugVisible == false");
                return;
            }

            // Both text fields must contain non-whitespace text before any calculation starts.
            if (string.IsNullOrWhiteSpace(DebugCustomerNumbers) || string.IsNullOrWhiteSpace(DebugExpectValues))
            {
                ShowErrorMessage("Fehler", "Mindestens eines der Felder ist leer.");
                return;
            }

            IsMandatoryLoading = true;

            // Splits on '\n' and drops blank lines, so the counts compared below can be lower than
            // the counts shown in the titles.
            List<string> splittedCustomerNumbers = DebugCustomerNumbers.Split('\n').Where(item => !string.IsNullOrWhiteSpace(item)).ToList();
            List<string> splittedExpected = DebugExpectValues.Split('\n').Where(item => !string.IsNullOrWhiteSpace(item)).ToList();

            // Customer numbers and expected values are paired by position, so their counts must
            // match.
            if (splittedExpected.Count != splittedCustomerNumbers.Count)
            {
                ShowErrorMessage("Fehler", $"Die Anzahl der Elemente stimmt nicht überein. Kundennummern={splittedCustomerNumbers.Count} Werte={splittedExpected.Count}");
                IsMandatoryLoading = false;
                return;
            }

            try
            {
            List<Tuple<string, double>> data = new List<Tuple<string, double>>();
            for (int i = 0; i < splittedCustomerNumbers.Count; i++)
            {
                // Trim also removes a trailing '\r' from CRLF input. Customer numbers are
                // left-padded with zeros to 10 characters, so "4711" becomes "0000004711".
                // double.Parse uses the current culture, and a line that cannot be parsed throws
                // into the catch below, which logs the error and clears the loading indicator.
                data.Add(new Tuple<string, double>(splittedCustomerNumbers[i].Trim().PadLeft(10, '0'), double.Parse(splittedExpected[i].Trim())));
            }

            // DebugYear and DebugDistrict are passed on as raw strings, without checks.
            DebugResult = await _debugSalesStatisticsService.FindDifferences(data, DebugYear, DebugDistrict);
            IsMandatoryLoading = false;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                IsMandatoryLoading = false;
            }
        }

        public async Task<string> DoDebugSalesStats()
        {
            if (!DebugVisible)
            {
                Logger.Warning("DebugVisible == false");
                return string.Empty;
            }

            int year = 0;
            // A year that is not an integer shows an error and returns an empty string, without
            // starting the calculation.
            if (!int.TryParse(DebugCustomerYear, out year))
            {
                ShowErrorMessage("Fehler", DebugCustomerYear + " ist keine gültige Zahl!");
                return string.Empty;
            }
            
            LoadingMessage = "Wird berechnet";
            IsLoading = true;
            // Removing the handler before adding it keeps at most one subscription, even when this
            // method is called more than once.
            _debugSalesStatisticsService.Progress -= SalesStatisticsServiceOnDebugProgress;
            _debugSalesStatisticsService.Progress += SalesStatisticsServiceOnDebugProgress;

            // Uses the district of the logged-in user, not DebugDistrict.
            string result = await _debugSalesStatisticsService.GetCustomerValues(UserService.CurrentUser.DistrictId, year, DebugIncludeEmptyValues);
            
            // Unsubscribes once the result has arrived, so later progress events no longer update
            // this view model.
            _debugSalesStatisticsService.Progress -= SalesStatisticsServiceOnDebugProgress;
            IsLoading = false;
            return result;
        }

        private void SalesStatisticsServiceOnDebugProgress(object sender, SynchronizationEventArgs synchronizationEventArgs)
        {
            // Shows the progress as a percentage, for example 42 becomes "42 %".
            SubLoadingMessage = $"{synchronizationEventArgs.Progress} %";
        }
    }
}

/*
 * Drives the data synchronization screen. It loads the user's settings and the lists of changed
 * and failed items, checks whether vehicle mileages were changed on the server, then runs the
 * synchronization service and turns its progress events into loading messages. Init either starts
 * a sync at once for an update run or only calls Setup to show pending items, and StartSync starts
 * a sync manually. Both paths go through HandleMileages, which may stop at a confirmation popup,
 * and end in DoSync. FinishSync reloads the lists and restores the idle state, while CancelLoading
 * and the _cancelling flag silence progress output during an abort.
 */
namespace MisaNor.Core.ViewModels.Synchronization
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using MisaNor.Core.Annotations;
    using MisaNor.Core.Application;
    using MisaNor.Core.CustomEventArgs;
    using MisaNor.Core.Exceptions;
    using MisaNor.Core.Extensions;
    using MisaNor.Core.Models.Common;
    using MisaNor.Core.Models.Users;
    using MisaNor.Core.Services.Customers;
    using MisaNor.Core.Services.Logging;
    using MisaNor.Core.Services.Reports;
    using MisaNor.Core.Services.Synchronization;
    using MisaNor.Core.Services.System;
    using MisaNor.Core.Services.Update;
    using MisaNor.Core.Services.Users;
    using MisaNor.Core.ViewModels.Navigation;
    using MisaNor.Core.Wrapper.Synchronizable;
    using Prinonor.Common.Debugging;
    using Prinonor.MvvmCross.Plugins.NetworkConnection;
    using Prinonor.MvvmCross.Plugins.Popup;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;

    #endregion

    /// <summary>
    /// IsLoading, LoadingMessage, Title, Notification, PopupCreator, UserService and the other
    /// screen state used below are declared in BaseNavigationViewModel; this class only sets and
    /// reads them.
    /// </summary>
    public class SynchronizationViewModel : BaseNavigationViewModel
    {
        #region Variables

        private readonly ISynchronizationService _synchronizationService;
        /// <summary>
        /// A public readonly field rather than a property, assigned once in the constructor.
        /// </summary>
        public readonly INetworkConnection NetworkConnection;
        private readonly ISystemService _systemService;

        /// <summary>
        /// Pending items from GetAllChangedSynchronizables, refreshed by Setup, so they show the
        /// state from whichever of Init or FinishSync ran last.
        /// </summary>
        private IEnumerable<SynchronizableWrapper> _synchronizableItems;

        /// <summary>
        /// Refreshed by Setup and again by DoSync right after the service returns, where the list
        /// feeds the log file check.
        /// </summary>
        private IEnumerable<SynchronizableWrapper> _synchronizationErrorItems;

        /// <summary>
        /// Both counts are cached by Setup from the two lists and are zero when a list is null.
        /// </summary>
        private int _amountSyncItems;
        private int _amountErrors;
        private bool _showExtendedView;
        /// <summary>
        /// False from construction until Setup or FinishSync completes; DoSync clears it again
        /// while the service runs.
        /// </summary>
        private bool _syncEnabled;
        private readonly ICustomerService _customerService;
        private readonly ILoggingService _loggingService;
        private readonly IUpdateService _updateService;
        private readonly ITravelReportService _travelReportService;

        #endregion
        #region Properties

        public IEnumerable<SynchronizableWrapper> SynchronizableItems
        {
            get => _synchronizableItems;
            set
            {
                _synchronizableItems = value;
                RaisePropertyChanged(() => SynchronizableItems);
            }
        }

        public IEnumerable<SynchronizableWrapper> SynchronizationErrorItems
        {
            get => _synchronizationErrorItems;
            set
            {
                _synchronizationErrorItems = value;
                RaisePropertyChanged(() => SynchronizationErrorItems);
            }
        }

        public int AmountSyncItems
        {
            get => _amountSyncItems;
            set
            {
                _amountSyncItems = value;
                RaisePropertyChanged(() => AmountSyncItems);
            }
        }

        public int AmountErrors
        {
            get => _amountErrors;
            set
            {
                _amountErrors = value;
                RaisePropertyChanged(() => AmountErrors);
            }
        }

        public bool ShowExtendedView
        {
            get => _showExtendedView;
            set
            {
                _showExtendedView = value;
                RaisePropertyChanged(() => ShowExtendedView);
            }
        }

        public bool SyncEnabled
        {
            get => _syncEnabled;
            set
            {
                _syncEnabled = value;
                RaisePropertyChanged(() => SyncEnabled);
            }
        }

        /// <summary>
        /// A snapshot taken at the end of Init; GetUserAddress reads the current user's address
        /// fresh instead.
        /// </summary>
        public Address UserAddress { get; set; }

        /// <summary>
        /// DoSync sets it false at the start and stores the service result only when StartSync
        /// returned without throwing, so an AlreadySyncException leaves it false.
        /// </summary>
        public bool SyncSuccess { get; set; }

        #endregion

        #region Events

        public event EventHandler CancelSync;
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public override ICommand CancelLoadingCommand => _cancelLoadingCommand ?? (_cancelLoadingCommand = new MvxCommand(CancelLoading));

        private IMvxCommand _cancelLoadingCommand;

        /// <summary>
        /// True from CancelLoading until the next DoSync resets it; while it is set, both progress
        /// handlers ignore incoming events so the abort message stays visible.
        /// </summary>
        private bool _cancelling;

        private void CancelLoading()
        {
            // A static flag on SynchronizationService, so it is not tied to the injected instance;
            // DoSync sets it back to false before each run.
            SynchronizationService.CancelSync = true;

            // The handler is called before _cancelling is set, because once the flag is true the
            // handler returns at once and this message would never be shown.
            SynchronizationServiceOnSyncProgress(this, new SynchronizationEventArgs("wird abgebrochen") { Cancel = true });

            CancelSync?.Invoke(this, EventArgs.Empty);

            _cancelling = true;
            
        }

        /// <summary>
        /// Raised by DoSync only after a run that is not an update run, and only when a subscriber
        /// is attached.
        /// </summary>
        public event EventHandler ContinueSync;

        #endregion

        #region Methods

        public SynchronizationViewModel(ISynchronizationService synchronizationService, IPopupCreator popupCreator,
            IUserService userService, ICustomerService customerService, ILoggingService loggingService, IUpdateService updateService, ITravelReportService travelReportService, INetworkConnection networkConnection, ISystemService systemService,
            IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            // Syncronisation started -> Syncbutton off
            SyncEnabled = false;

            IsLoading = true;
            _synchronizationService = synchronizationService;
            _customerService = customerService;
            _loggingService = loggingService;
            _updateService = updateService;
            _travelReportService = travelReportService;
            NetworkConnection = networkConnection;
            _systemService = systemService;
            Title = "Datenabgleich";

            // The cancel option is offered on every system type except the live system.
            CanCancelLoading = !(GlobalConstants.SystemType == SystemType.LiveSystem);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe exceptions that are not
        /// caught inside it.
        /// </summary>
        public async void Init(bool doUpdate)
        {
            _doUpdate = doUpdate;

            IsLoading = true;
            LoadingMessage = "Lade Einstellungen";

            SyncEnabled = false;

            // This calls the parameterless Init overload, not this method, because no argument is
            // passed and this method's parameter has no default.
            Init();
            
            var settings = await UserService.LoadSettings();

            ShowExtendedView = settings.DataSyncViewMode == DataSyncViewModes.Extended;

            var isInDomain = await _systemService.IsInternalDomain();

            // && binds tighter than ||, so data is sent when the system is not live and the base
            // URL differs from the live URL, or when the device is outside the internal domain. On
            // the live system inside the domain this is false || false, so nothing is sent; the
            // same system outside the domain gives true.
            _doSend = GlobalConstants.SystemType != SystemType.LiveSystem && GlobalConstants.BaseUrl != GlobalConstants.LiveSystemUrL || !isInDomain;

            if (!_doSend)
            {
                Notification = "Es werden keine Daten gesendet.";
            }

            IsLoading = true;

            // In the update path the mileage warning is suppressed (showWarning false).
            // HandleMileages runs DoSync in every case, so the sync runs once in this path.
            if (_doUpdate)
            {
                LoadingMessage = "Datenabgleich wird gestartet";

                // The display is kept awake until FinishSync releases it.
                _systemService.KeepDisplayAwake(true);

                try
                {
                    var mileages = await _synchronizationService.CheckMileage();

                    await HandleMileages(mileages, false);
                }
                catch (Exception e)
                {
                    // Only failures of CheckMileage or HandleMileages reach this handler; Setup is
                    // not run in this branch, so the item lists are not loaded here.
                    IsLoading = false;
                    ShowErrorMessage("Fehler", e.Message);
                }
            }
            else
            {
                // The sync itself is not started in this branch; only pending and failed items are
                // loaded.
                await Setup();
                
            }

            // Userdata kann gesetzt werden, wenn in vorheriger Ansicht Stammdaten abzufüllen sind.
            UserAddress = UserService.CurrentUser.Address;

        }

        /// <summary>
        /// Decides whether a sync may start right away. Null or empty input, or a list holding only
        /// changes made by the current user's district, goes straight to DoSync. Otherwise travel
        /// reports are corrected first. With showWarning false the sync then runs; with it true the
        /// sync runs only once the user confirms the popup, and this method returns before that
        /// happens.
        /// </summary>
        private async Task HandleMileages(List<Mileage> mileages, bool showWarning = true)
        {
            // Wurden Milages vom Server neu gesetzt?
            if (mileages == null || !mileages.Any())
            {
                // Mit Sync fortfahren
                await DoSync();
            }
            else
            {
                // Drops mileages whose ChangedBy equals the current user's DistrictId, so a
                // district's own changes never trigger a correction or a warning. For example,
                // three mileages, two of them changed by this district, leave one.
                mileages = mileages.Where(item => item.ChangedBy != UserService.CurrentUser.DistrictId).ToList();

                if (!mileages.Any())
                {
                    Logger.Log($"Nur eigene Mileages");

                    await DoSync();

                    return;
                }

                // From here on at least one mileage came from another district; the adjustment
                // below returns date values for the affected travel reports, which are listed in
                // the popup.
                LoadingMessage = "Neuer Kilometerstand gefunden";
                SubLoadingMessage = "Reiseberichte werden korrigiert";

                // Kilometereinträge der Reiseberichte nachbearbeiten
                var changes = await _travelReportService.AdjustKilometressFromStart(mileages);

                // Without a warning, the corrections are announced through ForAll and the sync
                // continues directly.
                if (!showWarning)
                {
                    $"Wurde durch Update gestartet. Kilometerstände von {changes.Count} Reiseberichten korrigiert.".ForAll();
                    await DoSync();
                    return;
                }

                // The message gets one block per remaining mileage, with plate, new value, who
                // changed it and when.
                var message = "Die Kilometerstände für die folgenden Fahrzeuge wurden geändert:\n\n";
                foreach (var mileage in mileages)
                    message += $"Kfz-Kennzeichen: {mileage.License}\nNeuer Kilometerstand: {mileage.Value} km\ngeändert durch: {mileage.ChangedBy}\ngeändert am: {mileage.ChangedAt:dd.MM.yyyy HH:mm}\n\n";

                if (changes.Any())
                {
                    message += "Dieses wird sich auf die folgenden Reiseberichte auswirken.\n\n";
                    // Joins the dates with a comma and no separator after the last one, so two
                    // reports give "first, second".
                    for (int i = 0; i < changes.Count; i++)
                    {
                        var change = changes[i];
                        message += change.ToString("dd.MM.yyyy");

                        if (i < changes.Count - 1)
                            message += ", ";
                    }
                    message += "\n\nSie können die Reiseberichte jetzt noch überarbeitet. Nach dem Datenabgleich wird dieses nicht mehr möglich sein.";
                }
                
                Logger.Log(message);

                // Loading is turned off so the popup can be used; DoSync turns it on again if the
                // user continues.
                IsLoading = false;
                // Only the confirm action gets a callback here, and failures of DoSync inside it
                // are caught and shown as an error message within the callback itself.
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", message,
                    "Datenabgleich fortsetzen",
                    "Datenabgleich abbrechen",
                    async () =>
                    {
                        try
                        {
                            await DoSync();
                        }
                        catch (Exception e)
                        {
                            IsLoading = false;
                            ShowErrorMessage("Fehler", e.Message);
                        }
                    }));
            }
        }

        /// <summary>
        /// Reloads both item lists and their counts and re-enables the sync button; Init calls it
        /// on the path without an update, and FinishSync calls it after a run.
        /// </summary>
        private async Task Setup()
        {
            // Syncronisation started -> Syncbutton off
            SyncEnabled = false;

            IsLoading = true;

            SynchronizableItems = await _synchronizationService.GetAllChangedSynchronizables();
            SynchronizationErrorItems = await _synchronizationService.GetAllSynchronizablesWithError();

            // A null list counts as zero items.
            AmountSyncItems = SynchronizableItems?.Count() ?? 0;
            AmountErrors = SynchronizationErrorItems?.Count() ?? 0;

            IsLoading = false;

            // Synronisation sucessful -> Syncbutton on
            SyncEnabled = true;
        }

        /// <summary>
        /// Manual entry point. A null result from CheckMileage skips HandleMileages, while an empty
        /// list passes through it and reaches DoSync the same way. The mileage warning is shown
        /// here, unlike in the update path of Init.
        /// </summary>
        public async Task StartSync()
        {
            IsLoading = true;
            LoadingMessage = "Datenabgleich wird gestartet";

            _systemService.KeepDisplayAwake(true);

            var mileages = await _synchronizationService.CheckMileage();

            if (mileages != null)
            {
                await HandleMileages(mileages);
            }
            else
            {
                await DoSync();
            }
           
        }

        /// <summary>
        /// _doUpdate is fixed by Init, _doSend is computed there and passed to the service, and
        /// _updateStarted records whether DoSync already launched the update so that FinishSync
        /// does not launch it again.
        /// </summary>
        private bool _doUpdate = false;
        private bool _updateStarted;
        private bool _doSend;

        private async Task DoSync()
        {
            // Per-run state is reset here so that a previous cancel or update flag does not carry
            // over into this run.
            SyncSuccess = false;

            _cancelling = false;
            _updateStarted = false;
            SynchronizationService.CancelSync = false;
            LoadingMessage = string.Empty;
            SubLoadingMessage = string.Empty;

            IsLoading = true;

            // Syncronisation started -> Syncbutton off
            SyncEnabled = false;
            bool success = true;
            try
            {
                // success takes the service's result; the catch blocks below handle the failure
                // cases.
                success = await _synchronizationService.StartSync(_doUpdate, _doSend);
            }
            catch (AlreadySyncException)
            {
                // A sync that is already running ends this call with a message; no error list is
                // fetched and no log files are checked.
                Logger.Error("Sync already active");
                Logger.Warning("Sync already active");
                IsLoading = false;
                ShowErrorMessage("Fehler", "Es läuft bereits ein Datenabgleich.");
                success = false;
                return;
            }
            catch (Exception e)
            {
                // Any other error is logged with its type, message and stack trace and passed on
                // to the caller, leaving SyncSuccess false.
                Logger.Log($"HandleException mit Exception: {e.GetType()} Nachricht: {e.Message} Stacktrace: {e.StackTrace}", Severity.Error);
                success = false;
                IsLoading = false;
                throw e;
            }

            // Fetched again after the service returns so that the log check sees the errors of
            // this run.
            SynchronizationErrorItems = await _synchronizationService.GetAllSynchronizablesWithError();

            await _loggingService.CheckAndSendLogFiles(SynchronizationErrorItems.ToList(), success);

            SyncSuccess = success;

            // An update run starts the update program and does not raise ContinueSync; any other
            // run raises ContinueSync if it has subscribers.
            if (_doUpdate)
            {
                Logger.Log("StartUpdate");
                _updateStarted = true;
                _updateService.StartUpdateProgramm(false);
            }else if (ContinueSync != null)
            {
                Logger.Log("ContinueSync");
                ContinueSync?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Restores the idle screen after a run: fresh lists, a popup for failed data types, the
        /// sync button enabled and the display allowed to sleep, then a refresh of the user data
        /// and the last sync state.
        /// </summary>
        public async Task FinishSync()
        {
           
            // Fortschritt zurücksetzen
            await Setup();
           
            // Runs after Setup, reading SyncErrors from the service as the finished run left it.
            CheckErrors();

            IsLoading = false;
            LoadingMessage = string.Empty;
            SubLoadingMessage = string.Empty;

            // Synronisation sucessful -> Syncbutton on
            SyncEnabled = true;

            _systemService.KeepDisplayAwake(false);

            // When _doUpdate is set, the update is started here only if DoSync has not started it.
            if (_doUpdate && !_updateStarted)
                _updateService.StartUpdateProgramm(false);

            await UserService.TryToCompleteUserData();

            LastSyncState = await UserService.GetLastSyncState();

            // Raised after TryToCompleteUserData, so bindings read IncompleteUserData with any
            // completed data.
            await RaisePropertyChanged(() => IncompleteUserData);
        }

        /// <summary>
        /// SyncErrors holds types, and each type's NameAttribute supplies a display name; types
        /// without one are left out. The popup appears only when at least one name was found, with
        /// one name per line.
        /// </summary>
        private void CheckErrors()
        {
            if (_synchronizationService.SyncErrors == null || !_synchronizationService.SyncErrors.Any()) return;

            var syncErrors = "";
            foreach (var type in _synchronizationService.SyncErrors)
            {
                var name = type.GetTypeInfo().GetCustomAttribute<NameAttribute>();
                if (name != null)
                {
                    syncErrors += name.Name + "\n";
                }
            }

            if (!string.IsNullOrWhiteSpace(syncErrors))
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Vorsicht", "Beim Abruf folgender Daten ist ein Fehler aufgetreten, eventuell ist eine neue Synchronisation notwendig:\n\n" + syncErrors));
            }
        }

        /// <summary>
        /// Pairs with ReqisterProgressOnService; every register call adds the handlers again, so
        /// two registrations without an unregister in between make each progress event run twice.
        /// </summary>
        public void UnreqisterProgressOnService()
        {
            _synchronizationService.SyncProgress -= SynchronizationServiceOnSyncProgress;
            _synchronizationService.BillPdfProgress -= SynchronizationServiceOnBillPdfProgress;
        }

        public void ReqisterProgressOnService()
        {
            _synchronizationService.SyncProgress += SynchronizationServiceOnSyncProgress;
            _synchronizationService.BillPdfProgress += SynchronizationServiceOnBillPdfProgress;
        }

        /// <summary>
        /// Bill PDF progress shows the message and, for substeps, a step counter such as "3 / 10";
        /// during a cancel it shows nothing new.
        /// </summary>
        private void SynchronizationServiceOnBillPdfProgress(object sender, SynchronizationEventArgs args)
        {
            if (_cancelling) return;

            if (args.Cancel)
            {
                LoadingMessage = args.Message;
                SubLoadingMessage = string.Empty;
            }
            else
            {
                LoadingMessage = args.Message;
                SubLoadingMessage = args.IsSubStep ? $"{args.Step} / {args.MaxSteps}" : string.Empty;
            }
        }

        /// <summary>
        /// Main steps replace the headline with the overall percentage and clear the subline.
        /// Substeps only change the subline, and only when MaxSteps is above zero; a substep with
        /// message "Items", Progress 40 and MaxSteps 5 shows "Items: 40%".
        /// </summary>
        private void SynchronizationServiceOnSyncProgress(object sender, SynchronizationEventArgs args)
        {
            if (_cancelling) return;

            if (args.Cancel)
            {
                LoadingMessage = args.Message;
                SubLoadingMessage = string.Empty;
            }
            else
            {
                // Each step is logged only when LogStopWatches is enabled.
                if (GlobalConstants.LogStopWatches)
                {
                    Logger.Log($"{args.Message} {args.Step}/{args.MaxSteps} [{sender}]", args.Severity);
                }
                
                if (args.IsSubStep)
                {
                    SubLoadingMessage = args.MaxSteps > 0 ? $"{args.Message}: {args.Progress}%" : string.Empty;
                }
                else
                {
                    SubLoadingMessage = string.Empty;
                    LoadingMessage = $"{args.Message}\n\nFortschritt gesamt: {args.Progress}%";
                }

            }
        }

        /// <summary>
        /// Reads the current user's address on each call, unlike the UserAddress snapshot taken in
        /// Init.
        /// </summary>
        public Address GetUserAddress()
        {
            return UserService.CurrentUser.Address;
        }

        #endregion
    }
}

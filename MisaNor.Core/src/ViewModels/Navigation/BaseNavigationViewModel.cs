/*
 * Serves as the common base of the page view models. It bundles bindable page state (titles,
 * loading and progress flags, notifications), the unsaved-changes flag, selection of a minor user
 * for sales-manager mode, and navigation through the injected navigation service. Init fetches the
 * synchronization state from the user service, and ReCheckLastSyncState fetches it again each time
 * the view becomes visible; that state drives the derived ViewsLocked and IncompleteUserData
 * flags. Going back runs through DoGoBackCommand and DeleteChanges, which cancel pending work via
 * PageCancellationTokenSource before closing the page.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Login;
using Prinonor.Common.Debugging;
using Prinonor.Common.Views;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Navigation
{
    public class BaseNavigationViewModel : MvxViewModel, IVisibilityAgnostic
    {
        /// <summary>
        /// Key under which DataHasChanged is kept in the saved-state bundle, stored as the text
        /// "True" or "False".
        /// </summary>
        private const string DataHasChangedKey = "datahaschanged";
        private readonly IMvxNavigationService _navigationService;
        private SynchronizationState? _lastSyncState;
        private string _title, _subTitle;
        private bool _dataHasChanged;
        private bool _backnavigationEnabled;
        private bool _isEditable;
        private bool _isLoading;
        private bool _isSaving;
        private bool _isMandatoryLoading;
        private bool _userDeselectable;
        private string _loadingMessage;
        private string _subLoadingMessage;
        private double _progress;
        private bool _showProgressBar;
        private bool _canCancelLoading;
        private string _notification;
        private MvxCommand _goBackCommand;
        private IMvxCommand _deselectMinorUserCommand;
        private IMvxCommand _emailValidationChangedCommand;
        private IMvxCommand _textFieldValidationCommand;

        /// <summary>
        /// Raised only through SendClearCache.
        /// </summary>
        public event EventHandler ClearNavigationCache;

        /// <summary>
        /// Bedeutet, dass keine Sync stattgefunden hat
        /// </summary>
        public bool IncompleteUserData => LastSyncState != null && LastSyncState != SynchronizationState.Finished;

        /// <summary>
        /// Bedeutet, dass KEINE Sync stattgefunden hat, Daten lokal aktuallisiert wurden, neue Daten vorhanden sind, oder eine Sync abgebrochen wurde. Benutzer hat hier nix zu suchen.
        /// Die Views müssen gesperrt werden. Ausnahme (Downloadliste)
        /// </summary>
        public bool ViewsLocked { get => LastSyncState != null && (LastSyncState != SynchronizationState.Finished && LastSyncState != SynchronizationState.Cancelled) && LastSyncState != SynchronizationState.Reload; }

        /// <summary>
        /// The setter raises a change only for itself. ViewsLocked and IncompleteUserData are
        /// computed from it, so Init and ReCheckLastSyncState raise those two afterwards. With
        /// null, both are false; with Cancelled or Reload, IncompleteUserData is true but
        /// ViewsLocked is false; with Finished, both are false.
        /// </summary>
        public SynchronizationState? LastSyncState
        {
            get => _lastSyncState;
            set {
                _lastSyncState = value;
                RaisePropertyChanged(() => LastSyncState);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string SubTitle
        {
            get => _subTitle;
            set
            {
                _subTitle = value;
                RaisePropertyChanged(() => SubTitle);
            }
        }

        public virtual bool DataHasChanged
        {
            // The stored flag counts only while IsEditable is true, so setting it to true on a
            // read-only page still reads back false.
            get => IsEditable && _dataHasChanged;
            set
            {
                _dataHasChanged = value;
                // DataChanged is virtual and runs here even when called from the base constructor,
                // before a derived constructor body has run. An override must therefore not depend
                // on state that the derived constructor sets.
                DataChanged();
                RaisePropertyChanged(() => DataHasChanged);
            }
        }

        public bool BacknavigationEnabled
        {
            get => _backnavigationEnabled;
            set
            {
                _backnavigationEnabled = value;
                RaisePropertyChanged(() => BacknavigationEnabled);
            }
        }

        /// <summary>
        /// Both values read the current minor user only while sales-manager mode is active and fall
        /// back to an empty string otherwise. They raise no change of their own, so selection and
        /// deselection raise them explicitly.
        /// </summary>
        public string MinorSalesManagerName => IsSalesManagerModeActive ? UserService.CurrentMinorUser.Name : string.Empty;
        public string MinorSalesManagerDistrict => IsSalesManagerModeActive ? UserService.CurrentMinorUser.DistrictId : string.Empty;
        public bool IsSalesManagerModeActive => UserService.IsSalesManagerModeActive;

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                RaisePropertyChanged(() => IsSaving);
            }
        }

        public bool IsMandatoryLoading
        {
            get => _isMandatoryLoading;
            set
            {
                _isMandatoryLoading = value;
                RaisePropertyChanged(() => IsMandatoryLoading);
            }
        }

        public bool UserDeselectable
        {
            get => _userDeselectable;
            set
            {
                _userDeselectable = value;
                RaisePropertyChanged(() => UserDeselectable);
            }
        }

        /// <summary>
        /// Net counters fed by the validation commands: each invalid report adds one, each valid
        /// report subtracts one, and no bound is kept. For example, reports of invalid, invalid,
        /// valid leave 1.
        /// </summary>
        public int InvalidEmails { get; private set; }
        public int InvalidTextfields { get; private set; }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set
            {
                _loadingMessage = value;
                RaisePropertyChanged(() => LoadingMessage);
            }
        }

        public string SubLoadingMessage
        {
            get => _subLoadingMessage;
            set
            {
                _subLoadingMessage = value;
                RaisePropertyChanged(() => SubLoadingMessage);
            }
        }

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set
            {
                _showProgressBar = value;
                RaisePropertyChanged(() => ShowProgressBar);
            }
        }

        public bool CanCancelLoading
        {
            get => _canCancelLoading;
            set
            {
                _canCancelLoading = value;
                RaisePropertyChanged(() => CanCancelLoading);
            }
        }

        public string Notification
        {
            get => _notification;
            set
            {
                _notification = value;
                RaisePropertyChanged(() => Notification);
                // ShowNotification is derived from Notification, so it is raised here as well for
                // its bindings to update.
                RaisePropertyChanged(() => ShowNotification);
            }
        }

        public bool ShowNotification => !string.IsNullOrWhiteSpace(Notification);
        public IPopupCreator PopupCreator { get; set; }
        protected IUserService UserService { get; set; }
        public virtual ICommand CancelLoadingCommand { get; private set; }

        public ICommand GoBackCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings see the same command
                // instance.
                _goBackCommand = _goBackCommand ?? new MvxCommand(DoGoBackCommand);
                return _goBackCommand;
            }
        }

        protected virtual void DoGoBackCommand()
        {
            // Pending changes require confirmation first. Only the yes button discards the changes
            // and closes the page; the no button writes a debug line and leaves the page open.
            if (this.DataHasChanged)
            {
                this.PopupCreator.ShowSimplePopup(new PopupOptions("Warnung", "Die vorgenommenen Änderungen werden verworfen. Fortfahren?", "Ja", "Nein",
                (() => this.DeleteChanges()),
                (() => Debug.WriteLine("Ich mache nichts!"))));
            }
            else
            {
                this.DeleteChanges();
            }
        }

        /// <summary>
        /// Created lazily on first access, like the other commands below.
        /// </summary>
        public IMvxCommand DeselectMinorUserCommand => _deselectMinorUserCommand ?? (_deselectMinorUserCommand = new MvxCommand(DeselectMinorUser));

        protected virtual void DeselectMinorUser()
        {
            Logger.Log(
                "Benutzer " + MinorSalesManagerName + " wird abgewählt.",
                Severity.Debug);
            // The three properties below are computed from the user service and do not notify on
            // their own, so they are raised after the service changes.
            UserService.DeselectMinorUser();

            // Update MinorSalesManager Governed Properties
            RaisePropertyChanged(() => IsSalesManagerModeActive);
            RaisePropertyChanged(() => MinorSalesManagerName);
            RaisePropertyChanged(() => MinorSalesManagerDistrict);
        }

        public IMvxCommand EmailValidationChangedCommand => _emailValidationChangedCommand ?? (_emailValidationChangedCommand = new MvxCommand<bool>(EmailValidationChanged));

        private void EmailValidationChanged(bool valid)
        {
            if (valid)
            {
                this.InvalidEmails--;
            }
            else
            {
                this.InvalidEmails++;
            }
        }

        public IMvxCommand TextFieldValidationCommand => _textFieldValidationCommand ?? (_textFieldValidationCommand = new MvxCommand<bool>(TextFieldValidation));

        private void TextFieldValidation(bool valid)
        {
            if (valid)
            {
                this.InvalidTextfields--;
            }
            else
            {
                this.InvalidTextfields++;
            }
        }

        protected virtual void DeleteChanges()
        {
            try
            {
                // Running operations are cancelled before the flag is cleared and the page is
                // closed. Any exception from these steps is logged with its message and stack
                // trace and is not rethrown, so the caller gets no error.
                this.CancelOperations();
                this.DataHasChanged = false;
                Close(this);
            }
            catch (Exception e)
            {
                Logger.Log(
                    e.Message,
                    Severity.Error);

                Logger.Log(
                    e.StackTrace,
                    Severity.Error);
            }
        }

        /// <summary>
        /// Token source for work bound to this page. CancelOperations replaces it after cancelling,
        /// while CloseView cancels and disposes it without a replacement.
        /// </summary>
        public CancellationTokenSource PageCancellationTokenSource = new CancellationTokenSource();

        public BaseNavigationViewModel(IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService)
        {
            BacknavigationEnabled = true;
            PopupCreator = popupCreator;
            UserService = userService;
            // Only the navigation service is checked for null here; the popup creator and user
            // service are stored as given.
            _navigationService = navigationService ?? throw new ArgumentNullException("navigationService");

            // Setting this through the property runs DataChanged, so the initial state is logged.
            DataHasChanged = false;
            UserDeselectable = true;
        }

        /// <summary>
        /// Wird von jedem ViewModel zu Beginn aufgerufen, alle grundlegenden VM Aufgaben erledigen. 
        /// Bei Aktionen, die eine Antwort vom Server brauchen, InitAsync() verwenden.
        /// </summary>
        public async void Init()
        {
            // The manager lists are ensured before the sync state is read. The login page counts
            // as finished, so this step does not lock it; every other page asks the user service
            // for the last sync state.
            await UserService.CheckAndCreateManagerLists();

            if (this is LoginViewModel) LastSyncState = SynchronizationState.Finished;
            else LastSyncState = await UserService.GetLastSyncState();

            await RaisePropertyChanged(() => ViewsLocked);
            await RaisePropertyChanged(() => IncompleteUserData);
        }

        protected void SendClearCache()
        {
            ClearNavigationCache?.Invoke(this, EventArgs.Empty);
        }

        public void SelectMinorUser(User minorUser)
        {
            // Fail Case
            if (minorUser == null) return;

            string text = "Soll der Benutzer \"" + minorUser.Name + "\" angewählt werden?";

            // Selection happens only in the yes action. The no button has no action, so declining
            // changes nothing.
            PopupCreator.ShowSimplePopup(
                new PopupOptions("Hinweis", text, "Ja, Benutzer anwählen", "Nein, Benutzer nicht anwählen",
                    () => { this.YesButtonDelegate(minorUser); }, null));
        }

        private void YesButtonDelegate(User minorUser)
        {
            // A false result from the user service is logged as a warning and shown in an error
            // popup. The sales-manager properties are not raised in that case, since nothing
            // changed.
            if(UserService.SelectMinorUser(minorUser) == false)
            {
                string errorText = "Der Benutzer \"" + minorUser.Name + "\" konnte nicht angewählt werden.";

                Logger.Log(errorText, Severity.Warning);
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", errorText));
            }
            else
            {
                Logger.Log(
                    "Benutzer \"" + minorUser.Name + "\" erfolgreich selektiert.",
                    Severity.Debug);

                // Update MinorSalesManager Governed Properties
                RaisePropertyChanged(() => IsSalesManagerModeActive);
                RaisePropertyChanged(() => MinorSalesManagerName);
                RaisePropertyChanged(() => MinorSalesManagerDistrict);
            }
        }

        /// <summary>
        /// Empty hooks that derived view models override to attach and detach their listeners.
        /// </summary>
        public virtual void AddListener()
        {
        }

        public virtual void RemoveListener()
        {
        }

        protected void CancelOperations()
        {
            Logger.Info($"{GetType()} -> CancelOperations");
            // The old source is cancelled but not disposed. A fresh source is then assigned, so
            // work started afterwards gets an uncancelled token.
            if (PageCancellationTokenSource.Token.CanBeCanceled)
            {
                PageCancellationTokenSource.Cancel();
            }

            PageCancellationTokenSource = new CancellationTokenSource();
        }

        public void CloseView()
        {
            // Loading flags are cleared first so the loading overlay does not stay up while the
            // page closes.
            IsLoading = false;
            IsSaving = false;
            IsMandatoryLoading = false;

            Logger.Log($"View [{GetType().FullName}] wird geschlossen", Severity.Debug);

            if (PageCancellationTokenSource.Token.CanBeCanceled)
            {
                PageCancellationTokenSource.Cancel();
            }
            // After this the field still refers to the disposed source, so no further work on this
            // instance should use its token.
            PageCancellationTokenSource.Dispose();

            Close(this);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            var hasChanges = "";
            // The stored text is read back with bool.Parse. A missing key leaves DataHasChanged at
            // its current value, and text other than "True" or "False" (case-insensitive) throws a
            // FormatException.
            if (state.Data.TryGetValue(DataHasChangedKey, out hasChanges))
            {
                DataHasChanged = bool.Parse(hasChanges);
            }
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // This stores the value the getter returns, which already includes IsEditable, so a
            // non-editable page saves "False".
            bundle.Data.Add(DataHasChangedKey, DataHasChanged.ToString());
            base.SaveStateToBundle(bundle);
        }

        protected virtual void DataChanged()
        {
            // Logs the effective value from the getter, not the raw field.
            Logger.Log($"ViewModel={GetType().Name}; DataHasChanged={DataHasChanged}");
        }

        public void ShowErrorMessage(string title, string message)
        {
            PopupCreator.ShowSimplePopup(new PopupOptions(title, message), true);
        }

        public void LogForAllSeverities(string text)
        {
            // Ugly, aber OK für einen Debug-Zweck.
            var severities = Enum.GetValues(typeof(Severity));
            // Writes the same text once for each value of the Severity enum.
            foreach (var severity in severities)
            {
                Logger.Log(
                    text, (Severity)severity);
            }
        }

        public void ShowPendingOrderWarning(PopupOptions.PopupOptionButtonEventHandler yesButtonDelegate, PopupOptions.PopupOptionButtonEventHandler noButtonDelegate)
        {
            // Both buttons must have an action; a missing one throws an ArgumentException before
            // any popup appears.
            if (yesButtonDelegate == null || noButtonDelegate == null)
            {
                throw new ArgumentException("Die Delegates dürfen nicht null sein.");
            }

            PopupCreator.ShowSimplePopup(
                new PopupOptions("Offene Auftragserfassung",
                    @"Es liegt eine nicht abgeschlossene Auftragserfassung vor. Wenn Sie fortfahren, wird der Auftrag gelöscht. Fortfahren?",
                    "Ja, löschen", "Nein, Auftragserfassung öffnen", yesButtonDelegate, noButtonDelegate));
        }

        public virtual async void BecameVisible(object state = null)
        {
            // Each time the view shows, the sync state is fetched again, so the lock flags follow
            // a sync that finished or started while the page was hidden.
            LoggerExtensions.ForAll("Showing ViewModel of Type " + GetType().Name);
            await ReCheckLastSyncState();
        }

        public virtual void BecameInvisible(object state = null)
        {
            LoggerExtensions.ForAll("Hiding ViewModel of Type " + GetType().Name);
        }

        [Obsolete( "Ist nur für die Kompabilität vorhanden! Für neue Features NavigateTo nutzen. Mehr Info unter: https://www.mvvmcross.com/documentation/fundamentals/navigation")]
        protected Task ShowViewModel<TViewModel>() where TViewModel : IMvxViewModel
        {
            // Makes the same call as the parameterless NavigateTo below.
            return _navigationService.Navigate<TViewModel>();
        }

        protected Task NavigateTo<TViewModel>() where TViewModel : IMvxViewModel
        {

            return _navigationService.Navigate<TViewModel>();
        }

        protected Task NavigateTo<TViewModel, TParameter>(TParameter parameter) where TViewModel : IMvxViewModel<TParameter>
        {
            // The parameter type must match the one the target view model declares through
            // IMvxViewModel<TParameter>, as MediaFlipViewModel does with its Parameter class.
            return _navigationService.Navigate<TViewModel, TParameter>(parameter);
        }

        protected Task Close(IMvxViewModel viewModel)
        {
            return _navigationService.Close(viewModel);
        }

        /// <summary>
        /// Wird im BecameVisble Event aufgerufen.
        /// </summary>
        public async Task ReCheckLastSyncState()
        {
            // Runs the same steps as Init, but without ensuring the manager lists first.
            if (this is LoginViewModel) LastSyncState = SynchronizationState.Finished;
            else LastSyncState = await UserService.GetLastSyncState();

            await RaisePropertyChanged(() => ViewsLocked);
            await RaisePropertyChanged(() => IncompleteUserData);
        }
    }
}

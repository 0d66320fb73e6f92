/*
 * Drives a screen for managing tours and the customers assigned to them. It loads all tours, and
 * selecting a tour loads that tour's customer templates, which the user can check, uncheck,
 * reorder or move to another tour. Checkbox edits are not written at once. They are collected in
 * added and removed allocation lists plus a reordered flag, and only SaveAllocations sends them to
 * the tour service before reloading. The SelectedTour setter is the hub: it remembers the previous
 * tour, asks for confirmation when unsaved changes exist, and then either reloads customers or
 * rolls the selection back. Navigation parameters arrive through Prepare before Initialize, and a
 * saved search string and tour index are restored from the state bundle before LoadData and
 * LoadCustomers use them.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Tours;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace MisaNor.Core.ViewModels.Tours
{
    public class TourManagementViewModel : BaseNavigationViewModel, IMvxViewModel<TourManagementViewModel.CustomerIdParameter>
    {
        private ObservableCollection<TourWrapper> _tours;
        private TourWrapper _selectedTour;

        private ObservableCollection<CustomerTourTemplate> _customers;
        private CustomerTourTemplate _selectedCustomer;

        private string _searchString;
        private bool _searchEnabled;

        private string _loadingMessage;

        private bool _dragModeActive;
        private CustomerTourTemplate _movingCustomer;
        /// <summary>
        /// Tours the moving customer is not yet part of; ShowMoveableList fills it and
        /// HideChooseTour clears it.
        /// </summary>
        private List<Tour> _moveableTours;
        private bool _isChooseTourVisible;

        /// <summary>
        /// Backing flag for TourIsEditable; the getter also requires IsEditable, so this flag can
        /// only narrow editability.
        /// </summary>
        private bool _tourIsEditabled;

        private bool _saveBtnEnabled;

        private readonly ITourService _tourService;
        private readonly ISynchronizationService _synchronizationService;

        private TourWrapper _tourToDelete;

        private FilterFunctions<CustomerTourTemplate> _filterFunctions;
        private MvxCommand<string> _filterCommand;

        private string _customerId;
        /// <summary>
        /// Id of the customer to highlight. The Customers setter uses it to reselect the same
        /// customer after every reload or filter, and the SelectedCustomer setter keeps it in step.
        /// </summary>
        private string _selectedCustomerId;
        /// <summary>
        /// Pending net changes of the current tour: customers unchecked that were in the tour, and
        /// customers checked that were not. LoadCustomers recreates both lists and ChangesOkClicked
        /// sets them to null.
        /// </summary>
        private List<CustomerTourWrapper> _removedAllocations;
        private List<CustomerTourWrapper> _addedAllocations;
        private IMvxCommand _saveAllocationsCommand;
        private IMvxCommand _moveCustomerCommand;
        private IMvxCommand _cancelMovingTourCommand;

        /// <summary>
        /// Tour selected before the last SelectedTour assignment. It lets an unchanged selection
        /// skip the reload and lets a cancelled switch return to the old tour.
        /// </summary>
        private TourWrapper _previousSelectedTour;
        /// <summary>
        /// Set by MoveUp and MoveDown so SaveAllocations sends the new order; every customer load
        /// clears it.
        /// </summary>
        private bool _reordered;
        /// <summary>
        /// Search string restored from the state bundle; LoadCustomers pushes it into SearchString
        /// after each load.
        /// </summary>
        private string _lcSearch;
        private string _id;
        /// <summary>
        /// Tour index restored from the state bundle. It is 0 when nothing was restored, and
        /// LoadData falls back to index 0 when it is out of range.
        /// </summary>
        private int _lcSeletectedTour;

        public ObservableCollection<TourWrapper> Tours
        {
            get => _tours;
            set
            {
                _tours = value;
                RaisePropertyChanged(() => Tours);
            }
        }

        public TourWrapper SelectedTour
        {
            get => _selectedTour;
            set
            {
                // The old value is captured before anything changes, so ChangeTourChangesExists
                // can compare old and new and ChangesCancelClicked can return to the old tour.
                _previousSelectedTour = _selectedTour;
                if (_selectedTour != null)
                {
                    _selectedTour.IsSelected = false;
                }

                if (value != null)
                {
                    value.IsSelected = true;
                }

                // Editability comes from the newly chosen tour's own flag; a null selection is
                // never editable.
                TourIsEditable = value != null && value.IsEditable;
                _selectedTour = value;

                // Runs after _selectedTour is updated, so the confirmation popup or the customer
                // reload already works on the new tour.
                ChangeTourChangesExists();

                RaisePropertyChanged(() => SelectedTour);
            }
        }

        public ObservableCollection<CustomerTourTemplate> Customers
        {
            get => _customers;
            set
            {
                _customers = value;
                // Search is only offered while a customer list exists; ChangesOkClicked sets the
                // list to null during a tour switch, which disables search until LoadCustomers
                // assigns the new list.
                SearchEnabled = value != null;

                // Only CustomerTourWrapper items are matched, by customer id. When the id is not
                // in the new list, SelectedCustomer becomes null, and that in turn clears
                // _selectedCustomerId.
                if (_customers != null && !string.IsNullOrWhiteSpace(_selectedCustomerId))
                {
                    SelectedCustomer = (Customers.OfType<CustomerTourWrapper>().FirstOrDefault(item => item.Customer.Id.Equals(_selectedCustomerId)));
                }

                RaisePropertyChanged(() => Customers);
            }
        }

        public CustomerTourTemplate SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                // Templates that are not wrappers are accepted as the selection, but they get no
                // highlight and the stored id becomes empty.
                var current = value as CustomerTourWrapper;
                var old = _selectedCustomer as CustomerTourWrapper;

                if (current != null)
                {
                    current.IsHighLighted = true;
                }

                if (old != null)
                {
                    old.IsHighLighted = false;
                }

                _selectedCustomer = value;

                _selectedCustomerId = current != null ? current.Customer.Id : "";

                RaisePropertyChanged(() => SelectedCustomer);
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }

        public bool SearchEnabled
        {
            get => _searchEnabled;
            set
            {
                _searchEnabled = value;
                RaisePropertyChanged(() => SearchEnabled);
            }
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set
            {
                _loadingMessage = value;
                RaisePropertyChanged(() => LoadingMessage);
            }
        }

        public bool DragModeActive
        {
            get => _dragModeActive;
            set
            {
                _dragModeActive = value;
                CheckAllowDrop();
                RaisePropertyChanged(() => DragModeActive);
            }
        }

        public CustomerTourTemplate MovingCustomer
        {
            get => _movingCustomer;
            set
            {
                _movingCustomer = value;
                RaisePropertyChanged(() => MovingCustomer);
            }
        }

        public List<Tour> MoveableTours
        {
            get => _moveableTours;
            set
            {
                _moveableTours = value;
                RaisePropertyChanged(() => MoveableTours);
            }
        }

        public bool IsChooseTourVisible
        {
            get => _isChooseTourVisible;
            set
            {
                _isChooseTourVisible = value;
                RaisePropertyChanged(() => IsChooseTourVisible);
            }
        }

        public bool TourIsEditable
        {
            // Requires both the tour's own flag and the screen-wide IsEditable, which Initialize
            // takes from the user's write permission.
            get => _tourIsEditabled && IsEditable;
            set
            {
                _tourIsEditabled = value;
                RaisePropertyChanged(() => TourIsEditable);
            }
        }

        public bool SaveBtnEnabled
        {
            // Save is enabled only with unsaved changes, edit rights and no save in progress. The
            // flag is cleared while saving and restored afterwards, and DataChanged re-raises this
            // property so the view sees changes to the other two conditions.
            get => DataHasChanged && IsEditable && _saveBtnEnabled;
            set
            {
                _saveBtnEnabled = value;
                RaisePropertyChanged(() => SaveBtnEnabled);
            }
        }

        public System.Windows.Input.ICommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }

        private void DoFilterCommand(string filter)
        {
            if (_filterFunctions != null)
            {
                // Each call switches the search function to customer-template matching before
                // applying the string. The filtered result replaces Customers, whose setter
                // re-applies the selected customer.
                _filterFunctions.SearchFilterFunction = _filterFunctions.FilterByCustomerTourTemplate;
                _filterFunctions.ActiveSearchString = filter;
                Customers = _filterFunctions.Filter();
            }
        }

        public IMvxCommand SaveAllocationsCommand => _saveAllocationsCommand = _saveAllocationsCommand ?? new MvxCommand(SaveAllocations);

        /// <summary>
        /// Returns at once when nothing changed. Additions are sent first, then removals. A removal
        /// whose wrapper reports HasWarning is held back and only counted, so the user can confirm
        /// it in ShowAllocationWarning. When that popup appears, its buttons decide on saving and
        /// reloading; otherwise customers are reloaded here, which also resets the pending lists
        /// and the change flag.
        /// </summary>
        private async void SaveAllocations()
        {
            if (!DataHasChanged) return;

            SaveBtnEnabled = false;

            LoadingMessage = "Änderungen werden gespeichert...";
            IsLoading = true;
            bool warning = false;

            // The null checks inside the loop conditions let a save run even after
            // ChangesOkClicked has set the lists to null.
            for (int i = 0; _addedAllocations != null && i < _addedAllocations.Count; i++)
            {
                await _tourService.AddCustomerToTour(SelectedTour.Tour, _addedAllocations[i].Customer);
            }

            for (int i = 0; _removedAllocations != null && i < _removedAllocations.Count; i++)
            {
                CustomerTourWrapper customer = _removedAllocations[i];
                if (!customer.HasWarning)
                {
                    await _tourService.RemoveCustomerFromTour(SelectedTour.Tour, customer.Customer);
                }
                else
                {
                    warning = true;
                }
            }

            IsLoading = false;

            if (_reordered)
            {
                // The order sent is that of the in-tour wrappers in Customers as currently
                // displayed, after MoveUp and MoveDown have rearranged it.
                var customersInTour = Customers?.OfType<CustomerTourWrapper>().Where(item => item.IsInCurrentTour).ToList();
                await _tourService.ReorderTour(SelectedTour.Tour, customersInTour);
            }

            if (warning)
            {
                ShowAllocationWarning();
            }
            else
            {
                await ReloadCustomers();
            }

            SaveBtnEnabled = true;
        }

        public IMvxCommand MoveCustomerCommand => _moveCustomerCommand = _moveCustomerCommand ?? new MvxCommand<int?>(MoveCustomer);

        /// <summary>
        /// Looks up the wrapper for the tour id and passes its position. An unknown id gives no
        /// wrapper and index -1, which AddCustomerToTour ignores as out of range.
        /// </summary>
        private void MoveCustomer(int? tourId)
        {
            var tourWrapper = Tours.FirstOrDefault(t => t.Tour.Id == tourId);
            var index = Tours.IndexOf(tourWrapper);
            AddCustomerToTour(index);
        }

        public IMvxCommand CancelMovingTourCommand => _cancelMovingTourCommand = _cancelMovingTourCommand ?? new MvxCommand(CancelMovingTour);

        private void CancelMovingTour()
        {
            HideChooseTour();
        }

        public TourManagementViewModel(
            ITourService tourService,
            IPopupCreator popupCreator,
            IUserService userService,
            ISynchronizationService synchronizationService,
            IMvxNavigationService mvxNavigationService) : base(popupCreator, userService, mvxNavigationService)
        {
            _tourService = tourService;
            _synchronizationService = synchronizationService;

            // Goes through the setter, so TourIsEditable is cleared; ChangeTourChangesExists
            // returns early for null, so nothing is loaded.
            SelectedTour = null;
            SearchEnabled = false;

            Title = "Tourenverwaltung";
        }

        /// <summary>
        /// The index restored by ReloadFromBundle picks the initial tour, falling back to the
        /// first. For example, with 3 tours and a saved index of 5, tour 0 is chosen. Assigning
        /// SelectedTour starts loading that tour's customers.
        /// </summary>
        public async Task LoadData()
        {
            Tours = await _tourService.GetAllTourWrapper(null);

            if (Tours.Count > 0)
            {
                SelectedTour = Tours[_lcSeletectedTour >= 0 && _lcSeletectedTour < Tours.Count ? _lcSeletectedTour : 0];
            }
        }

        /// <summary>
        /// Called before Initialize; the empty-string defaults of the parameter mean nothing is
        /// preselected.
        /// </summary>
        public void Prepare(CustomerIdParameter parameter)
        {
            _customerId = parameter.CustomerId;
            _id = parameter.Id;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // IsEditable is forced to true while loading, then replaced by the user's write
            // permission once the data is in place.
            IsMandatoryLoading = true;
            UserDeselectable = false;
            IsEditable = true;

            await LoadData();

            if (!string.IsNullOrWhiteSpace(_id))
            {
                // Navigating by tour identifier overrides the restored or default selection. When
                // no identifier matches, SelectedTour becomes null and no customers are loaded.
                SelectedTour = Tours.FirstOrDefault(item => item.Tour.TourIdentifier.Equals(_id));
            }

            if (!string.IsNullOrWhiteSpace(_customerId))
            {
                // Only stored here; the Customers setter applies it the next time a customer list
                // is assigned.
                _selectedCustomerId = _customerId;
            }

            IsEditable = UserService.UserCanWriteData();
            SaveBtnEnabled = true;

            IsMandatoryLoading = false;
        }

        protected override void DeselectMinorUser()
        {
            PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "In der Tourenverwaltung kann der aktuell angewählte Benutzer nicht abgewählt werden."));
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // The filter's search string goes into the bundle first. The selected tour is stored
            // by its position, found by tour Id, so ReloadFromBundle and LoadData can restore it.
            bundle = FilterFunctions<CustomerTourTemplate>.SaveSearchStringToBundle(_filterFunctions, bundle);

            if (SelectedTour != null && Tours != null && Tours.Count > 0)
            {
                var idx = Tours.ToList().FindIndex(item => item.Tour.Id.Equals(SelectedTour.Tour.Id));
                bundle.Data.Add("selectedindex", idx.ToString());
            }
            base.SaveStateToBundle(bundle);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            _lcSearch = FilterFunctions<CustomerTourTemplate>.ReloadSearchStringFromBundle(state);

            string sel = "";

            // On failure TryParse writes 0 into _lcSeletectedTour, so an unreadable entry selects
            // the first tour.
            if(state.Data.TryGetValue("selectedindex", out sel))
            {
                if (int.TryParse(sel, out _lcSeletectedTour))
                {
                    Logger.Log($"_lcSearch={_lcSearch}; _lcSeletectedTour={_lcSeletectedTour}");
                }
            }
        }

        /// <summary>
        /// Every load starts a fresh change set, fetches the selected tour's templates and marks
        /// the data as unchanged. A stopwatch times the whole load and logs the result at the end.
        /// </summary>
        private async Task LoadCustomers()
        {
            var watch = Stopwatch.StartNew();

            LoadingMessage = "Kunden werden geladen...";
            IsLoading = true;

            _addedAllocations = new List<CustomerTourWrapper>();
            _removedAllocations = new List<CustomerTourWrapper>();
            // Without a selected tour the list becomes null, which also disables search through
            // the Customers setter.
            Customers = SelectedTour != null ? await _tourService.GetCustomerTourTemplates(SelectedTour.Tour,this) : null;

            for (int i = 0; Customers != null && i < Customers.Count; i++)
            {
                CustomerTourWrapper customer = Customers[i] as CustomerTourWrapper;

                // Only wrappers already in the current tour get a back reference to this view
                // model.
                if (customer != null && customer.IsInCurrentTour) customer.ViewModel = this;
            }
            // The filter helper is created once and kept across tours; each load replaces its
            // unfiltered source with the new list.
            if(_filterFunctions == null)
            {
                _filterFunctions = new FilterFunctions<CustomerTourTemplate>();
            }
            _filterFunctions.SetUnfilteredItems(Customers);

            // Freshly loaded data counts as unchanged, and any earlier reorder is forgotten.
            DataHasChanged = false;
            IsLoading = false;
            _reordered = false;

            // The restored search string is never cleared, so every load writes it back into
            // SearchString.
            if (!string.IsNullOrWhiteSpace(_lcSearch))
            {
                SearchString = _lcSearch;
            }
            watch.Stop();
            watch.Log();
        }

        private void ChangeTourChangesExists()
        {
            // Reassigning the same tour or clearing the selection does nothing. With unsaved
            // changes the user must confirm before the new tour's customers load; otherwise they
            // load right away.
            if (SelectedTour == _previousSelectedTour || SelectedTour == null) return;
            
            if (DataHasChanged)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "In der aktuellen Tour befinden sich nicht gespeicherte Änderungen. Durch Wechseln der Tour werden diese Änderungen verworfen. Fortfahren?",
                    "Ja, Änderungen verwerfen",
                    "Nein, Tour nicht wechseln",
                    ChangesOkClicked,
                    ChangesCancelClicked));
            }
            else
            {
                ChangesOkClicked();
            }
        }

        /// <summary>
        /// Discards pending changes: the list and both change sets are dropped, and the filter's
        /// source is reset before the new tour's customers are fetched.
        /// </summary>
        private async void ChangesOkClicked()
        {
            Customers = null;

            _addedAllocations = null;
            _removedAllocations = null;

            _filterFunctions?.ResetUnfilteredItems();

            await LoadCustomers();
        }

        /// <summary>
        /// Setting _selectedTour before the property makes the setter record the previous tour as
        /// both old and new value. ChangeTourChangesExists then returns early, so nothing reloads
        /// and the unsaved edits stay. The first line removes the selection mark from the rejected
        /// tour.
        /// </summary>
        private void ChangesCancelClicked()
        {
            _selectedTour.IsSelected = false;
            _selectedTour = _previousSelectedTour;
            SelectedTour = _previousSelectedTour;
        }

        /// <summary>
        /// Runs func directly when nothing changed, otherwise only after the user confirms;
        /// cancelling only writes a log entry.
        /// </summary>
        private void ExitViewChangesExists(PopupOptions.PopupOptionButtonEventHandler func)
        {
            if (DataHasChanged)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "In der aktuellen Tour befinden sich nicht gespeicherte Änderungen. Durch Wechseln der Ansicht werden diese Änderungen verworfen. Fortfahren?",
                    "Ja, Änderungen verwerfen",
                    "Nein, Ansicht nicht wechseln",
                    func,
                    () => Logger.Log("Cancel clicked")));
            }
            else
            {
                func();
            }
        }

        /// <summary>
        /// Lists the names of the held-back removals that carry a warning. Confirming removes them;
        /// declining reloads the tour, which discards all pending changes, including those
        /// removals.
        /// </summary>
        private void ShowAllocationWarning()
        {
            List<CustomerTourWrapper> customers = _removedAllocations.Where(item => item.HasWarning).ToList();
            string message = "Die folgenden Kunden sind nach dem Entfernen keiner Tour zugeordnet:\n\n";

            foreach (CustomerTourWrapper customer in customers)
            {
                message += customer.Customer.Name + "\n";
            }

            message += "\nFortfahren?";

            PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", message,
                "Ja, Änderungen speichern",
                "Nein, diese Zuweisungen nicht ändern",
                SaveWarningAllocations,
                async () => await ReloadCustomers()));
        }

        /// <summary>
        /// Removes only the warned customers, since SaveAllocations already removed the others. The
        /// reload afterwards resets the pending lists.
        /// </summary>
        private async void SaveWarningAllocations()
        {
            LoadingMessage = "Änderungen werden gespeichert...";
            IsLoading = true;
            SaveBtnEnabled = false;

            List<CustomerTourWrapper> warnings = _removedAllocations.Where(item => item.HasWarning).ToList();
            foreach (CustomerTourWrapper customerTourWrapper in warnings)
            {
                await _tourService.RemoveCustomerFromTour(SelectedTour.Tour, customerTourWrapper.Customer);
            }

            await ReloadCustomers();
            SaveBtnEnabled = true;
        }

        /// <summary>
        /// LoadCustomers assigns the unfiltered list, so an active filter is re-applied by
        /// searching again. The save button stays disabled while this runs.
        /// </summary>
        private async Task ReloadCustomers()
        {
            SaveBtnEnabled = false;
            await LoadCustomers();

            if (_filterFunctions != null && _filterFunctions.IsFilterActive)
            {
                Customers = _filterFunctions.Search(_filterFunctions.FilterByCustomerTourTemplate);
            }
            SaveBtnEnabled = true;
        }

        /// <summary>
        /// With drag mode off, every tour accepts drops. With it on, a tour accepts a drop only if
        /// the current user may write data for the tour's district and, when the moving item is a
        /// wrapper, the customer is not already in that tour. Only the DragModeActive setter calls
        /// this.
        /// </summary>
        private void CheckAllowDrop()
        {
            var casted = MovingCustomer as CustomerTourWrapper;

            foreach (var tourWrapper in Tours)
            {
                var userCanSetTour = UserService.UserCanWriteUserData(tourWrapper.Tour.DistrictId, UserService.CurrentUser, false);
                tourWrapper.AllowDrop = !DragModeActive || (userCanSetTour &&
                (casted == null || !casted.CustomerIsInTour(tourWrapper.Tour)));
            }
        }

        /// <summary>
        /// Leaving for the tour detail view goes through the unsaved-change prompt; the tour id is
        /// passed as a string.
        /// </summary>
        public void TourDetailClicked(TourWrapper tour)
        {
            ExitViewChangesExists( () =>
            {
                NavigateTo<TourViewModel, TourViewModel.Parameter>(new TourViewModel.Parameter()
                {  
                    TourId = tour.Tour.Id.ToString()
                });
            });
        }

        /// <summary>
        /// The service decides whether the tour is empty. Only an empty tour offers deletion;
        /// otherwise an information popup with a single button is shown.
        /// </summary>
        public async void TourDeleteClicked(TourWrapper tour)
        {
            IsMandatoryLoading = true;
            bool tourIsEmpty = await _tourService.TourIsEmpty(tour.Tour);
            IsMandatoryLoading = false;

            if (tourIsEmpty)
            {
                string message = $"Soll die Tour \"{tour.Tour.Description}\" wirklich gelöscht werden?";
                PopupCreator.ShowSimplePopup(new PopupOptions("Tour löschen", message, "Ja, löschen", "Nein", () => DeleteTourDelegate(tour) ));
            }
            else
            {
                string message = $"Die Tour \"{tour.Tour.Description}\" kann nicht gelöscht werden, so lange dieser noch Kunden zugeordnet sind";
                PopupCreator.ShowSimplePopup(new PopupOptions("Tour löschen", message, "OK"));
            }
        }

        /// <summary>
        /// The selection moves off the deleted tour before the tour leaves the list, so the
        /// SelectedTour setter loads another tour's customers. When this was the only tour,
        /// FirstOrDefault yields null and nothing loads.
        /// </summary>
        private async void DeleteTourDelegate(TourWrapper tourWrapper)
        {
            IsMandatoryLoading = true;

            await _tourService.DeleteTour(tourWrapper.Tour);

            if (SelectedTour == tourWrapper)
            {
                SelectedTour = Tours.FirstOrDefault(tour => tour != tourWrapper);
            }

            _tours.Remove(tourWrapper);

            IsMandatoryLoading = false;
        }

        /// <summary>
        /// Checks run in order: write permission for the tour's district, identifier format, then
        /// uniqueness. Each failure shows a popup, logs a warning and clears IsSaving.
        /// </summary>
        public async void TourRename(TourWrapper tour, string identifier, string description)
        {
            IsSaving = true;

            if (!UserService.UserCanWriteUserData(tour.Tour.DistrictId, UserService.CurrentUser, true))
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",  "Sie dürfen diese Tour nicht bearbeiten."));
                Logger.Log("Sie dürfen diese Tour nicht bearbeiten.", Severity.Warning);
                IsSaving = false;
                return;
            }

            identifier = CheckIdentifier(identifier);
            if (identifier == null)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Tour-ID darf nicht länger als 6 Zeichnen sein."));
                Logger.Log("Die Tour-ID darf nicht länger als 6 Zeichnen sein.", Severity.Warning);
                IsSaving = false;
                return;
            }

            // The lookup is skipped when the identifier is unchanged, so a tour never collides
            // with itself.
            if (tour.Tour.TourIdentifier != identifier)
            {
                Tour checkTour = await _tourService.GetTourByIdentifier(identifier);

                if (checkTour != null)
                {
                    string msg = $"Die gewünschte Tour-ID \"{identifier}\" ist schon vergeben. Bitte wählen Sie eine andere Tour-ID.";
                    PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", msg));
                    Logger.Log(msg, Severity.Warning);
                    IsSaving = false;
                    return;
                }
            }

            tour.Tour.TourIdentifier = identifier;
            tour.Tour.Description = description;
            await _tourService.UpdateTour(tour.Tour);

            Tours.Update(tour);
            // When the renamed tour is already selected, the setter sees no change and does not
            // reload; otherwise this switches to it like a user selection.
            SelectedTour = tour;

            IsSaving = false;
        }
        
        /// <summary>
        /// Keeps the added and removed lists as net differences from the loaded state. Checking a
        /// customer that is in the removed list only takes it out of that list; checking one that
        /// is in neither list adds it to the added list. Unchecking mirrors this. Checking and then
        /// unchecking the same customer leaves both lists empty, so DataHasChanged falls back to
        /// _reordered.
        /// </summary>
        public void CustomerClicked(CustomerTourWrapper customer)
        {
            try
            {
                if (_addedAllocations == null) _addedAllocations = new List<CustomerTourWrapper>();
                if (_removedAllocations == null) _removedAllocations = new List<CustomerTourWrapper>();

                // The code treats IsChecked as the state after the click.
                if (customer.IsChecked)
                {
                    if (_removedAllocations.Contains(customer))
                    {
                        _removedAllocations.Remove(customer);
                    }
                    else if (!_addedAllocations.Contains(customer))
                    {
                        _addedAllocations.Add(customer);
                    }
                }
                else
                {
                    if (_addedAllocations.Contains(customer))
                    {
                        _addedAllocations.Remove(customer);
                    }
                    else if (!_removedAllocations.Contains(customer))
                    {
                        _removedAllocations.Add(customer);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"CustomerId = {customer.Customer.Id}: {ex.Message}", Severity.Error);
            }

            DataHasChanged = _reordered || (_addedAllocations != null && _addedAllocations.Count > 0) || (_removedAllocations != null && _removedAllocations.Count > 0);
        }

        /// <summary>
        /// Returns null for blank input or more than 6 characters, else the input unchanged. For
        /// example, "ABC123" passes, while "ABCDEFG" (7 characters) and "  " become null. Both
        /// callers show the length message in either case.
        /// </summary>
        public string CheckIdentifier(string indentifier)
        {
            return string.IsNullOrWhiteSpace(indentifier) || indentifier.Length > 6 ? null : indentifier;
        }

        /// <summary>
        /// Validates the identifier and its uniqueness before anything is created. In sales manager
        /// mode with a selected user of another district, the user must first confirm; the confirm
        /// button calls this method again with force set, which skips that question. The tour is
        /// always created for CurrentUser.
        /// </summary>
        public async void CreateNewTour(string identifier, string description, bool force = false)
        {
            identifier = CheckIdentifier(identifier);
            if (identifier == null)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Tour-ID darf nicht länger als 6 Zeichnen sein."));
                return;
            }

            IsSaving = true;
            Tour tour = await _tourService.GetTourByIdentifier(identifier);
            if (tour != null)
            {
                IsSaving = false;
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", $"Die gewünschte Tour-ID \"{identifier}\" ist schon vergeben. Bitte wählen Sie eine andere Tour-ID."));
                return;
            }

            try
            {
                if (!force && UserService.IsSalesManagerModeActive && !UserService.CurrentUser.DistrictId.Equals(UserService.CurrentMinorUser.DistrictId))
                {
                    PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                        $"Es ist ein Benutzer selektiert. Die erstellte Tour wird für dem aktuell angemeldeten Benutzer \"{ UserService.CurrentUser.Name }\" gespeichert. Fortfahren?",
                        "Ja, Tour erstellen",
                        "Nein, Tour nicht erstellen",
                        () => CreateNewTour(identifier, description, true)));
                    IsSaving = false;
                    return;
                }

                tour = await _tourService.CreateNewTour(identifier, description, UserService.CurrentUser);

                if (tour == null)
                {
                    Logger.Log("tour == null", Severity.Warning);
                    IsSaving = false;
                    PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Beim Anlegen der Tour ist ein Fehler aufgetreten. Bitte versuchen Sie es später erneut"));
                    return;
                }

                // Tours are reloaded only when the displayed district is the current user's own.
                // The new tour is then selected by identifier, falling back to the first tour.
                if (!UserService.IsSalesManagerModeActive || UserService.CurrentUser.DistrictId.Equals(UserService.CurrentMinorUser.DistrictId))
                {
                    Tours = await _tourService.GetAllTourWrapper(UserService.CurrentUser);
                    TourWrapper newTour = Tours.FirstOrDefault(item => item.Tour.TourIdentifier == identifier);
                    SelectedTour = newTour ?? Tours[0];
                }
             }
            catch (Exception ex)
            {
                IsSaving = false;
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Beim Anlegen der Tour ist ein Fehler aufgetreten. Bitte versuchen Sie es später erneut"));
                Logger.Log(ex.StackTrace, Severity.Error);
            }

            // Reached after success and after a caught exception alike, so IsSaving ends up false
            // on both paths.
            IsSaving = false;
        }

        public void FilterVisibility()
        {
            if (_filterFunctions != null)
            {
                // Re-applies the current filter settings to the unfiltered customers without
                // changing the search function.
                Customers = _filterFunctions.Filter();
            }
        }

        /// <summary>
        /// Drop handler for the tour at the given position. It does nothing for an item that is not
        /// a wrapper, an out-of-range index or a tour that rejects drops. The prompt says move when
        /// the customer is in the selected tour and add otherwise. Declining ends drag mode, which
        /// makes CheckAllowDrop allow drops on every tour again.
        /// </summary>
        public void AddCustomerToTour(int tourIndex)
        {
            CustomerTourWrapper casted = MovingCustomer as CustomerTourWrapper;
            TourWrapper tour = tourIndex >= 0 && tourIndex < Tours.Count ? Tours[tourIndex] : null;

            if (casted != null && tour != null && tour.AllowDrop)
            {
                string messageRemove = $"Der Kunde {casted.Customer.Name} wird aus der Tour {SelectedTour.Tour.TourIdentifier}-{SelectedTour.Tour.Description} entfernt und der Tour {tour.Tour.TourIdentifier}-{tour.Tour.Description} hinzugefügt. Fortfahren?";
                string okRemove = "Ja, den Kunden verschieben";
                string cancelRemove = "Nein, den Kunden nicht verschieben";

                string messageAdd = $"Den Kunden {casted.Customer.Name} der Tour {tour.Tour.TourIdentifier}-{tour.Tour.Description} hinzufügen?";
                string okAdd = "Ja, den Kunden einfügen";
                string cancelAdd = "Nein, den Kunden nicht einfügen";

                string message = casted.CustomerIsInTour(SelectedTour.Tour) ? messageRemove : messageAdd;
                string ok = casted.CustomerIsInTour(SelectedTour.Tour) ? okRemove : okAdd;
                string cancel = casted.CustomerIsInTour(SelectedTour.Tour) ? cancelRemove : cancelAdd;

                PopupCreator.ShowSimplePopup(new PopupOptions("Hinweis", message, ok, cancel,
                    () => MoveCustomerToTour(tour, casted),
                    () => DragModeActive = false));
            }
        }

        private async void MoveCustomerToTour(TourWrapper tour, CustomerTourWrapper customer)
        {
            if (tour == null || customer == null)
            {
                Logger.Log($"tour={tour}, customer={customer}", Severity.Warning);
                return;
            }

            LoadingMessage = "Kunde wird verschoben...";
            IsLoading = true;

            // Computed before the service calls change membership. The displayed list only needs a
            // refresh when the customer was added to the selected tour or taken out of it; a move
            // between two other tours leaves it unchanged.
            var reload = tour.Tour.Id.Equals(SelectedTour.Tour.Id) || customer.CustomerIsInTour(SelectedTour.Tour);

            // The chooser is closed before the awaited service calls, so it cannot be used again
            // while the move runs.
            HideChooseTour();
            await _tourService.RemoveCustomerFromTour(SelectedTour.Tour, customer.Customer);
            await _tourService.AddCustomerToTour(tour.Tour, customer.Customer);

            if (reload)
            {
                await ReloadCustomers();
            }

            IsLoading = false;
        }

        private void HideChooseTour()
        {
            // Also clears MovingCustomer, so a later CheckAllowDrop no longer excludes tours for
            // that customer.
            IsChooseTourVisible = false;
            MoveableTours = null;
            MovingCustomer = null;
        }

        /// <summary>
        /// Offers every tour the customer is not yet in and stores the customer for MoveCustomer;
        /// does nothing when tours or the customer are missing.
        /// </summary>
        public void ShowMoveableList(CustomerTourWrapper customer)
        {
            if (Tours == null || customer == null) return;
            List<Tour> moveableTours = new List<Tour>();
            foreach (TourWrapper tour in Tours)
            {
                if (!customer.CustomerIsInTour(tour.Tour))
                {
                    moveableTours.Add(tour.Tour);
                }
            }

            MovingCustomer = customer;
            MoveableTours = moveableTours;
            IsChooseTourVisible = true;
        }

        /// <summary>
        /// SaveBtnEnabled depends on DataHasChanged, so it is raised again whenever the base class
        /// reports a data change.
        /// </summary>
        protected override void DataChanged()
        {
            base.DataChanged();
            RaisePropertyChanged(() => SaveBtnEnabled);
        }

        /// <summary>
        /// Numbers the in-tour wrappers 1 to n in their current list order and gives each the
        /// total. For example, with three in-tour customers they get Index 1, 2 and 3, each with
        /// Count 3; customers not in the tour are skipped.
        /// </summary>
        private void ReorderIndexes()
        {
            var customerTourWrappers = Customers?.OfType<CustomerTourWrapper>().Where(item => item.IsInCurrentTour).ToList();

            int index = 0;
            int count = customerTourWrappers.Count;

            foreach (var customerTourWrapper in customerTourWrappers)
            {
                customerTourWrapper.Count = count;
                customerTourWrapper.Index = ++index;
            }
        }

        public void MoveDown(CustomerTourWrapper ctx)
        {
            if (ctx == null) return;

            // Inserting at before + 2 and then removing at before swaps the item with its
            // successor. For example, [A,B,C] with A at 0 becomes [A,B,A,C] and then [B,A,C]. For
            // the last item, next is Count + 1 and the guard stops.
            int before = Customers.IndexOf(ctx);
            if (before < 0) return;

            int next = before + 2;
            if (next > Customers.Count) return;

            Customers.Insert(next, ctx);
            Customers.RemoveAt(before);

            ReorderIndexes();

            DataHasChanged = true;
            _reordered = true;
        }

        public void MoveUp(CustomerTourWrapper ctx)
        {
            if (ctx == null) return;

            int before = Customers.IndexOf(ctx);
            // Index 0 cannot move up. Removing first and inserting at before - 1 swaps the item
            // with its predecessor: for example, [A,B,C] with C at 2 becomes [A,B] and then
            // [A,C,B].
            if (before <= 0) return;

            int next = before - 1;

            Customers.Remove(ctx);
            Customers.Insert(next, ctx);

            ReorderIndexes();

            DataHasChanged = true;
            _reordered = true;
        }

        /// <summary>
        /// Navigation parameter whose setters are internal to the assembly. The empty defaults fail
        /// the IsNullOrWhiteSpace checks in Initialize, so nothing is preselected unless a value is
        /// given.
        /// </summary>
        public class CustomerIdParameter
        {
            public string CustomerId { get; internal set; } = string.Empty;
            public string Id { get; internal set; } = string.Empty;
        }
    }
}

/*
 * Loads one travel report, checks that the current user may read it, and shows that user's single
 * reports for the report's date as a numbered, filterable list. The report comes from the travel
 * report service's pending report if one is set, otherwise by the id in the navigation parameter.
 * Prepare must run before Initialize because Initialize reads NavigationParameter. Filtering
 * always restarts from the unfiltered items kept in the filter helper, so deletions update both
 * lists. Saving stores the pending report first, then persists the order of the displayed
 * wrappers.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;


namespace MisaNor.Core.ViewModels.Reports
{
    public class TravelReportSingleReportsViewModel : BaseNavigationViewModel, IMvxViewModel<TravelReportSingleReportsViewModel.Parameter>
    {
        private readonly IOrderService _orderService;
        private readonly ISingleReportService _singleReportService;
        private readonly ITravelReportService _travelReportService;
        private readonly ISynchronizationService _synchronizationService;

        /// <summary>
        /// Holds the full, unfiltered set of wrappers that ApplyFilter starts from. It is created
        /// on the first Initialize and kept across later ones.
        /// </summary>
        private FilterFunctions<SingleReportWrapper> _filterFunctions;
        private List<BaseFilter<SingleReportWrapper>> _filters;

        private bool _showThirdPage;

        private ObservableCollection<SingleReportWrapper> _singleReportWrappers;
        private bool _canAddNewReport;
        private bool _showThirdPageBtnEnabled;

        private MvxCommand _onTravelDetailViewViewClickCommand;
        private IMvxCommand _mapClickedCommand;
        private IMvxCommand _showThirdPageCommand;
        private IMvxCommand _saveTravelReportCommand;

        #region Properties
        public List<BaseFilter<SingleReportWrapper>> Filters { get => _filters; set { _filters = value; RaisePropertyChanged(() => Filters); } }

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public bool ShowThirdPage { get => _showThirdPage; set { _showThirdPage = value; RaisePropertyChanged(() => ShowThirdPage); } }
        public bool FiltersVisible
        {
            get => Filters != null && Filters.Count > 0;
        }

        private TravelReport TravelReport { get; set; }

        /// <summary>
        /// The setter moves the CollectionChanged handler from the old collection to the new one.
        /// Every list replacement therefore keeps renumbering on additions working, and the dropped
        /// list no longer reports to this view model.
        /// </summary>
        public ObservableCollection<SingleReportWrapper> SingleReportWrappers
        {
            get => _singleReportWrappers;
            set
            {
                if (_singleReportWrappers != null)
                {
                    _singleReportWrappers.CollectionChanged -= ReportsCollectionChanged;
                }
                _singleReportWrappers = value;
                if (_singleReportWrappers != null)
                {
                    _singleReportWrappers.CollectionChanged += ReportsCollectionChanged;
                }
                RaisePropertyChanged(() => SingleReportWrappers);
            }
        }
        /// <summary>
        /// The stored flag is combined with sales manager mode on read, so the button stays hidden
        /// in that mode whatever Initialize sets.
        /// </summary>
        public bool CanAddNewReport { get => _canAddNewReport && !IsSalesManagerModeActive; set { _canAddNewReport = value; RaisePropertyChanged(() => CanAddNewReport); } }

        public bool ShowThirdPageBtnEnabled { get => _showThirdPageBtnEnabled; set { _showThirdPageBtnEnabled = value; RaisePropertyChanged(() => ShowThirdPageBtnEnabled); } }
        #endregion
        #region EventHandlers
        public event EventHandler ReportSaved;
        #endregion

        public TravelReportSingleReportsViewModel(
            ISingleReportService singleReportService,
            ITravelReportService travelReportService,
            IPopupCreator popupCreator,
            IOrderService orderService,
            IUserService userService,
            ISynchronizationService synchronizationService,
            IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _singleReportService = singleReportService;
            _travelReportService = travelReportService;
            _orderService = orderService;
            _synchronizationService = synchronizationService;

            CanAddNewReport = false;
            ShowThirdPage = false;
            ShowThirdPageBtnEnabled = false;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public async override Task Initialize()
        {
            await base.Initialize();
            var watch = Stopwatch.StartNew();

            // A failed parse leaves reportId at 0. The id is used only when the service has no
            // pending report, because the pending report takes priority.
            int.TryParse(NavigationParameter.TravelReportId, out int reportId);

            TravelReport = _travelReportService.PendingReport
                           ?? await _travelReportService.GetTravelReportById(reportId);

            // Reached when neither a pending report nor a stored report for the id exists. The
            // popup's confirm callback closes this view, and returning here skips all further
            // loading.
            if (TravelReport == null)
            {
                Logger.Log("Kann id " + NavigationParameter.TravelReportId + " nicht parsen.", Severity.Error);
                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Fehler",
                    "Der Reisebericht mit der Id " + NavigationParameter.TravelReportId + " konnte nicht geladen werden",
                    "OK",
                    null,
                    () => Close(this)));
                return;
            }
            // The permission check runs before any single reports are loaded. A refused user gets
            // the same close-on-confirm popup as a missing report.
            if (!UserService.UserCanReadUserData(TravelReport.CreatingUserId))
            {
                string message = $"Der Benutzer [Id={UserService.CurrentUser.DistrictId}] versucht den Bericht [Id={TravelReport.Id}] von Benutzer [Id={TravelReport.CreatingUserId}] zu öffnen";
                Logger.Log(message, Severity.Warning);
                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Fehler",
                    "Sie haben keine Berechtigung, den Reisebericht mit der Id " + NavigationParameter.TravelReportId + " zu öffnen",
                    "OK",
                    null,
                    () => Close(this)));
                return;
            }

            SingleReportWrappers = await _singleReportService.GetSingleReportsByDate(TravelReport.Date, TravelReport.CreatingUser);
            
            // The format gives a two-digit day, a two-digit month and a four-digit year separated
            // by dots. The day name comes from the current culture, so its language follows the
            // device settings.
            string date = string.Format("{0:dd.MM.yyyy}", TravelReport.Date);
            CultureInfo culture = CultureInfo.CurrentCulture;
            string day = culture.DateTimeFormat.GetDayName(TravelReport.Date.DayOfWeek);

            Title = "Reisebericht für " + day + ", " + date;
            SubTitle = TravelReport.CreatingUserId + " " + TravelReport.CreatingUser.Name;

            // Numbering has to happen before the filter helper copies the list, so the unfiltered
            // items carry their indexes too.
            CheckAndSetIndexInTravelReport();

            if (_filterFunctions == null)
            {
                _filterFunctions = new FilterFunctions<SingleReportWrapper>();
            }

            _filterFunctions.SetUnfilteredItems(SingleReportWrappers);
            // On a first load no filters exist yet. If filters were restored from saved state
            // before this runs, they are applied to the freshly loaded items instead.
            if (Filters == null)
            {
                Filters = new List<BaseFilter<SingleReportWrapper>>();
            }
            else
            {
                ApplyFilter(Filters);
            }

            // Editing requires both conditions: the report's sync status must be Inserted, and the
            // user must be allowed to write the creator's data.
            IsEditable = TravelReport.SyncStatus == SynchronizationStatus.Inserted 
                         && UserService.UserCanWriteUserData(TravelReport.CreatingUserId);

            // The second argument is true whenever the report is no longer in the Inserted state.
            // The button enable flag is set only after this lookup finishes.
            ShowThirdPage = await _singleReportService.DoAttachableOutOfBandSingleReportsExist(TravelReport.Date, TravelReport.SyncStatus != SynchronizationStatus.Inserted, TravelReport.CreatingUser);
            ShowThirdPageBtnEnabled = true;
            // New reports can be added only by the creating user, and only while the report's sync
            // status is not Ok.
            CanAddNewReport = TravelReport.SyncStatus != SynchronizationStatus.Ok &&
                              TravelReport.CreatingUserId == UserService.CurrentUser.DistrictId;
            watch.Stop();
            watch.Log();
        }

        /// <summary>
        /// Numbers the wrappers 1 to n in list order and writes the same number into each report.
        /// For example, three wrappers get 1, 2 and 3.
        /// </summary>
        private void CheckAndSetIndexInTravelReport()
        {
            int index = 0;
            foreach (SingleReportWrapper srw in SingleReportWrappers)
            {
                index++;
                srw.Index = index;
                srw.Report.IndexInTravelReport = index;
            }
        }
        public event EventHandler SalesManagerModeDeactivated;

        public ICommand OnTravelDetailViewViewClickCommand
        {
            get
            {
                // Created lazily on first access, and the same instance is returned after that.
                // The other command properties follow the same pattern.
                _onTravelDetailViewViewClickCommand = _onTravelDetailViewViewClickCommand ?? new MvxCommand(ShowTravelReportDetailViewCommand);
                return _onTravelDetailViewViewClickCommand;
            }
        }
        private void ShowTravelReportDetailViewCommand()
        {
            // A report without an id is passed as 0, because GetValueOrDefault returns 0 for an
            // empty int.
            NavigateTo<TravelReportDetailViewModel, TravelReportDetailViewModel.Parameter>(new TravelReportDetailViewModel.Parameter { ReportId = TravelReport.Id.GetValueOrDefault() });
        }

        public IMvxCommand MapClickedCommand
        {
            get
            {
                _mapClickedCommand = _mapClickedCommand ?? new MvxCommand(MapClicked);
                return _mapClickedCommand;
            }
        }

        /// <summary>
        /// When the order has unsaved changes, the user picks between saving first and leaving
        /// without saving. Both choices end in the map view.
        /// </summary>
        private void MapClicked()
        {
            if (DataHasChanged)
            {
                string text = "Die Reihenfolge der Einzelberichte würde geändert. Soll der Reisebericht und die Reihenfolge vor dem Wechsel in die Kartenansicht gespeichert werden?";
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", text, "Ja, speichern und fortfahren", "Nein, fortfahren ohne zu speichern", SaveAndShowMapView, ShowMapView));
            }
            else
            {
                ShowMapView();
            }
        }

        private async void SaveAndShowMapView()
        {
            // Passes false so the view stays open. The map navigation happens only after the save
            // task completes.
            await SaveTravelReport(false);
            ShowMapView();
        }

        private void ShowMapView()
        {
            NavigateTo<TravelReportTourViewModel, TravelReportTourViewModel.Parameter>(new TravelReportTourViewModel.Parameter
            {
                ReportId = TravelReport.Id.ToString()
            });
        }

        /// <summary>
        /// Each filter narrows the result of the one before it, so an item must pass every filter
        /// to stay. With no filter helper, filtering starts from the currently shown list instead.
        /// </summary>
        public void ApplyFilter(List<BaseFilter<SingleReportWrapper>> filters)
        {
            ObservableCollection<SingleReportWrapper> newList;

            newList = _filterFunctions != null ? _filterFunctions.GetUnfilteredItems() : SingleReportWrappers;

            foreach (var filter in filters)
            {
                newList = filter.Filter(newList.ToList()).ToObservableCollection();
            }

            SingleReportWrappers = newList;
            Filters = filters;
            // FiltersVisible is computed from Filters, so its change has to be raised here by
            // hand.
            RaisePropertyChanged(() => FiltersVisible);
        }

        /// <summary>
        /// A copy is edited and assigned instead of removing in place, so the property setter
        /// notifies the view. The same wrapper is removed from the unfiltered items, otherwise the
        /// next ApplyFilter would bring it back.
        /// </summary>
        public async void DeleteReport(SingleReportWrapper srw)
        {
            ObservableCollection<SingleReportWrapper> newList = SingleReportWrappers.ToList().ToObservableCollection();
            newList.Remove(srw);
            SingleReportWrappers = newList;
            if (_filterFunctions != null)
            {
                ObservableCollection<SingleReportWrapper> unfiltered = _filterFunctions.GetUnfilteredItems().ToList().ToObservableCollection();
                unfiltered.Remove(srw);
                _filterFunctions.SetUnfilteredItems(unfiltered);
            }

            // The linked order is adjusted before the report itself is deleted.
            await HandleReportDelete(srw.Report);
            await _singleReportService.DeleteReport(srw.Report);
        }

        private async Task HandleReportDelete(SingleReport report)
        {
            // Only customer contact reports that refer to an order need extra handling. Every
            // other report type returns at once.
            if (!(report is CustomerContactReport contactReport) || contactReport.OrderId == null)
                return;
            //nach löschen der customerContactReport muss die order|OrderWithVisit in eine reine Order umgewandelt werden.
            var order = await _orderService.GetOrderForOrderId(contactReport.OrderId);
            if (order == null || order.OrderType != OrderType.OrderWithVisit)
                return;
            order.OrderType = OrderType.OrderWithoutVisit;
            // The order is marked for update before it is saved locally, so the changed type is
            // picked up by synchronization.
            _synchronizationService.MarkForUpdate(order);
            await _orderService.UpdateOrder(order);
        }

        /// <summary>
        /// The same CustomerId is used as the interested person id for interest reports. Internal
        /// contact reports do not navigate anywhere.
        /// </summary>
        public void ShowDetailView(SingleReportWrapper srw)
        {
            var customerId = srw.CustomerId;
            if (srw.Report is CustomerContactReport)
            {
                NavigateTo<CustomerDetailViewModel, CustomerDetailViewModel.Parameter>(new CustomerDetailViewModel.Parameter
                {
                    CustomerId = customerId
                });
            }
            if (srw.Report is InterestReport)
            {
                NavigateTo<InterestedPersonDetailViewModel, InterestedPersonDetailViewModel.Parameter>(new InterestedPersonDetailViewModel.Parameter
                {
                    InterestedPersonId = customerId
                });
            }
        }

        public async void ShowNewCustomerContactViewModel()
        {
            // A pending order blocks creating a contact report. The second popup button opens the
            // pending order instead.
            if (await _orderService.IsOrderPending())
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Offene Auftragserfassung", "Es liegt eine offene Auftragserfassung vor. Schließen Sie diese zunächst ab, bevor ein Kundenkontaktbericht angelegt werden kann.",
                    "OK", "Auftragserfassung öffnen", OkButtonDelegate, OpenOrder));
            }
            else
            {
                int travelReportId = -1;
                if (TravelReport.Id != null)
                    travelReportId = TravelReport.Id.Value;

                await NavigateTo<NewCustomerContactReportViewModel, NewCustomerContactReportViewModel.Parameter>(
                    new NewCustomerContactReportViewModel.Parameter {ReportId = travelReportId});
            }
        }

        public IMvxCommand ShowThirdPageCommand
        {
            get
            {
                _showThirdPageCommand = _showThirdPageCommand ?? new MvxCommand(DoShowThirdPage);
                return _showThirdPageCommand;
            }
        }

        /// <summary>
        /// Storing the report as pending lets Initialize use it without a lookup when this view
        /// loads again. The button stays disabled until Initialize enables it. Only the creating
        /// user's order of wrappers is written.
        /// </summary>
        private async void DoShowThirdPage()
        {
            IsMandatoryLoading = true;
            ShowThirdPageBtnEnabled = false;
            _travelReportService.PendingReport = TravelReport;

            if (UserService.CurrentUser.DistrictId == _travelReportService.PendingReport.CreatingUserId)
                await _singleReportService.ReorderSingleReportWrappers(SingleReportWrappers);

            NavigateTo<TravelReportDelayedSingleReportsViewModel, TravelReportDelayedSingleReportsViewModel.Parameter>(
                new TravelReportDelayedSingleReportsViewModel.Parameter()
                {
                    TravelReportId = TravelReport.Id ?? -1
                });
            // NavigateTo is not awaited, so the loading flag clears as soon as navigation starts.
            IsMandatoryLoading = false;
        }

        public IMvxCommand SaveTravelReportCommand
        {
            get
            {
                _saveTravelReportCommand = _saveTravelReportCommand ?? new MvxCommand(SaveTravelReport);
                return _saveTravelReportCommand;
            }
        }

        /// <summary>
        /// Used by the save command, and always closes the view after a successful save.
        /// </summary>
        private async void SaveTravelReport()
        {
            await SaveTravelReport(true);
        }

        private async Task SaveTravelReport(bool close)
        {
            IsSaving = true;
            LoadingMessage = "wird gespeichert...";
            // Without a pending report, only the order is saved. If the pending report fails to
            // save, the error popup shows and the method returns before reordering, raising the
            // event or closing.
            if (_travelReportService.PendingReport != null) 
            {
                var res = await _travelReportService.SaveTravelReport(_travelReportService.PendingReport, close);
                if (res == null)
                {
                    IsSaving = false;
                    PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Der Reisebericht konnte nicht gespeichert werden."));
                    return;
                }
            }
            // Saves the order of the currently displayed wrappers, which is the filtered list when
            // filters are active.
            await _singleReportService.ReorderSingleReportWrappers(SingleReportWrappers);
          
            // Listeners are notified before the view closes.
            ReportSaved?.Invoke(this, EventArgs.Empty);
            IsSaving = false;
            if (close)
                Close(this);
        }

        private void OpenOrder()
        {
            ShowViewModel<RecordOrderViewModel>();
        }

        private void OkButtonDelegate()
        {
            //Do nothing here. Listing view just needs the answer. No further action needed.
        }

        /// <summary>
        /// A missing travel report id is sent as -1 here, while ShowReportView uses 0 for the same
        /// case.
        /// </summary>
        public void ShowNewInterestReportViewModel()
        {
            int id = -1;
            if (TravelReport.Id != null)
                id = (int)TravelReport.Id;

            NavigateTo<NewInterestReportViewModel, NewInterestReportViewModel.Parameter>(
                new NewInterestReportViewModel.Parameter {ReportId = id});
        }

        public void ShowNewInternalContactReportViewModel()
        {
            int id = -1;
            if (TravelReport.Id != null)
                id = (int)TravelReport.Id;

            NavigateTo<NewInternalContactReportViewModel, NewInternalContactReportViewModel.Parameter>(
                new NewInternalContactReportViewModel.Parameter {ReportId = id});
        }

        /// <summary>
        /// Only the confirm choice has a callback. Declining leaves the user on this view with the
        /// changes kept.
        /// </summary>
        public void ShowReportViewModel(SingleReportWrapper srw)
        {
            if (DataHasChanged)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Es liegen nicht gespeicherte Änderungen vor. Diese Änderungen werden verworfen. Fortfarhen?", "Ja, Änderungen verwerfen", "Nein, nicht fortfahren",
                    () => ShowReportView(srw)));
            }
            else
            {
                ShowReportView(srw);
            }
        }

        /// <summary>
        /// Missing ids fall back to 0. The report type chooses the editor, and a report matching
        /// none of the three types causes no navigation.
        /// </summary>
        private void ShowReportView(SingleReportWrapper srw)
        {
            int travelReportId = 0;
            int singleReportId = 0;
            if (srw.Report.Id != null)
                singleReportId = srw.Report.Id.Value;
            if (TravelReport.Id != null)
                travelReportId = TravelReport.Id.Value;

            if (srw.Report is CustomerContactReport)
            {
                NavigateTo<NewCustomerContactReportViewModel, NewCustomerContactReportViewModel.Parameter>(
                    new NewCustomerContactReportViewModel.Parameter()
                    {
                        CustomerId = srw.CustomerId,
                        ReportId = travelReportId,
                        SingleReportId = singleReportId
                    });
            }
            if (srw.Report is InterestReport)
            {
                NavigateTo<NewInterestReportViewModel, NewInterestReportViewModel.Parameter>(
                    new NewInterestReportViewModel.Parameter()
                    {
                        ReportId = travelReportId,
                        SingleReportId = singleReportId
                    });
            }
            if (srw.Report is InternalContactReport)
            {
                NavigateTo<NewInternalContactReportViewModel, NewInternalContactReportViewModel.Parameter>(
                    new NewInternalContactReportViewModel.Parameter()
                    {
                        ReportId = travelReportId,
                        SingleReportId = singleReportId
                    });
            }
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // The search string and the filters are written before the base class stores its own
            // state.
            bundle = FilterFunctions<SingleReportWrapper>.SaveSearchStringToBundle(_filterFunctions, bundle);

            bundle = _filters.SaveFiltersToBundle(bundle);

            base.SaveStateToBundle(bundle);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            // Filters are restored after the base state. Because Filters is then non-null, a later
            // Initialize applies them to the loaded items.
            Filters = Filters.ReloadFilterByStrings<BaseFilter<SingleReportWrapper>>(state);
        }

        /// <summary>
        /// Only additions count as a change. The list is renumbered from 1 and replaced, and the
        /// setter moves the handler to the new list. Items are added to that list before it is
        /// subscribed, so this handler does not run again.
        /// </summary>
        private void ReportsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add) return;
            DataHasChanged = true;
            var newList = new ObservableCollection<SingleReportWrapper>();

            int index = 1;
            foreach (SingleReportWrapper srw in SingleReportWrappers)
            {
                srw.Report.IndexInTravelReport = index;
                srw.Index = index;
                newList.Add(srw);
                index++;
            }
            SingleReportWrappers = newList;
        }

        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();
            // Subscribers are told first, then the view closes, because it belongs to the user who
            // was deselected.
            SalesManagerModeDeactivated?.Invoke(this, EventArgs.Empty);
            Close(this);
        }

        /// <summary>
        /// The id stays a string until Initialize parses it. Its internal setter limits who can set
        /// it to code in the same assembly.
        /// </summary>
        public class Parameter
        {
            public string TravelReportId { get; internal set; }
        }
    }
}

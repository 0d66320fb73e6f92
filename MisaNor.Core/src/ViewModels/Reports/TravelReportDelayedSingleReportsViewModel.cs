/*
 * Lists the single reports that were submitted later for one travel report. Initialize loads the
 * travel report, either the service's pending one or one fetched by id. It then loads the
 * attachable single reports, keeping only those with a valid send date when the travel report is
 * out-of-band. From the list, a report can be deleted, which also downgrades a linked order. It
 * can be opened in its edit view, or its customer or interested-person detail view can be opened.
 * The save command saves the service's pending travel report and closes the view.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.Reports
{
    public class TravelReportDelayedSingleReportsViewModel : BaseNavigationViewModel, IMvxViewModel<TravelReportDelayedSingleReportsViewModel.Parameter>
    {
        /// <summary>
        /// The default instance means a missing Prepare call leaves TravelReportId at zero.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public class Parameter
        {
            public int TravelReportId { get; internal set; }
        }

        private TravelReport TravelReport { get; set; }

        private ObservableCollection<SingleReportWrapper> _singleReports;

        public ObservableCollection<SingleReportWrapper> SingleReports
        {
            get => _singleReports;
            set
            {
                _singleReports = value;
                RaisePropertyChanged(() => SingleReports);
            }
        }

        private bool _canAddNewReport;

        /// <summary>
        /// The getter also hides adding while sales manager mode is active, whatever the stored
        /// flag says.
        /// </summary>
        public bool CanAddNewReport
        {
            get => _canAddNewReport && !IsSalesManagerModeActive;
            set
            {
                _canAddNewReport = value;
                RaisePropertyChanged(() => CanAddNewReport);
            }
        }

        /// <summary>
        /// Computed with no backing field, so Initialize raises its change once the travel report
        /// and the list are loaded. It is true when the travel report is out-of-band or the first
        /// listed report is marked SendInOutOfBand, and false otherwise, never null.
        /// </summary>
        public bool? IsOutOfBandReport
        {
            get
            {
                if (TravelReport != null && TravelReport.OutOfBands) return true;

                else if (SingleReports != null && SingleReports.FirstOrDefault() != null && SingleReports.FirstOrDefault().SendInOutOfBand) return true;

                else return false;
            }
        }

        private readonly ISingleReportService _singleReportService;
        private readonly ITravelReportService _travelReportService;
        private readonly ISynchronizationService _synchronizationService;
        private readonly IOrderService _orderService;

        public TravelReportDelayedSingleReportsViewModel(
            IPopupCreator popupCreator,
            IUserService userService,
            ISingleReportService singleReportService,
            ITravelReportService travelReportService,
            ISynchronizationService synchronizationService,
            IOrderService orderService,
            IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _singleReportService = singleReportService;
            _travelReportService = travelReportService;
            _synchronizationService = synchronizationService;
            _orderService = orderService;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            IsLoading = true;
            LoadingMessage = "Berichte werden geladen...";

            int reportId = NavigationParameter.TravelReportId;

            // Prefers the service's pending report and otherwise loads by id with no user
            // argument.
            TravelReport = _travelReportService.PendingReport ??
                await _travelReportService.GetTravelReportById(reportId, null, true);

            // If no travel report is found, the view logs the id, shows an error popup whose
            // button closes it, and returns. Title, the list and the flags stay unset.
            if (TravelReport == null)
            {
                Logger.Log($"Kann id {reportId} nicht parsen.", Prinonor.Common.Debugging.Severity.Error);
                IsLoading = false;
                PopupCreator.ShowSimplePopup(
                    new PopupOptions(
                        "Fehler",
                        $"Der Reisebericht mit der Id {reportId} konnte nicht geladen werden",
                        "OK",
                        null,
                        () => Close(this)));
                return;
            }

            Title = "Nachträglich eingereichte Einzelberichte";
            // Shows the creating user's id followed by that user's name.
            SubTitle = TravelReport.CreatingUserId + " " + TravelReport.CreatingUser.Name;

            SingleReports = await _singleReportService.GetAttachableSingleReportsForTravelReport(TravelReport);
            if (TravelReport.OutOfBands)
            {
                // For out-of-band travel reports only reports whose SendDate passes IsValid stay
                // in the list. The filtered sequence is wrapped in a new collection, which raises
                // SingleReports again.
                SingleReports = SingleReports.Where(item => item.Report.SendDate.IsValid()).ToObservableCollection();
            }

            // Adding is allowed only when the travel report's status is not Updated and the
            // current user's DistrictId matches its creator.
            CanAddNewReport = TravelReport.SyncStatus != Models.Synchronization.SynchronizationStatus.Updated && TravelReport.CreatingUserId == UserService.CurrentUser.DistrictId;

            RaisePropertyChanged(() => IsOutOfBandReport);

            LoadingMessage = string.Empty;
            IsLoading = false;
        }

        /// <summary>
        /// The list is rebuilt without the wrapper and reassigned before any service call, so the
        /// row disappears at once. Orders are adjusted next and the report is deleted last. A
        /// failure in either awaited call still leaves the row removed from the list.
        /// </summary>
        public async void DeleteReport(SingleReportWrapper srw)
        {
            var newList = SingleReports.ToList();
            newList.Remove(srw);
            SingleReports = newList.ToObservableCollection();

            await HandleReportDelete(srw.Report);
            await _singleReportService.DeleteReport(srw.Report);
        }

        private async Task HandleReportDelete(SingleReport report)
        {
            // Only customer contact reports with an OrderId are handled. A linked order of type
            // OrderWithVisit is changed to OrderWithoutVisit, marked for synchronization and then
            // updated. Any other order type is left unchanged.
            if (!(report is CustomerContactReport contactReport) || contactReport.OrderId == null) return;
            var order = await _orderService.GetOrderForOrderId(contactReport.OrderId);
            if (order == null || order.OrderType != Models.Orders.OrderType.OrderWithVisit) return;
            order.OrderType = Models.Orders.OrderType.OrderWithoutVisit;
            _synchronizationService.MarkForUpdate(order);
            await _orderService.UpdateOrder(order);
        }

        public void ShowReportViewModel(SingleReportWrapper srw)
        {
            // Unsaved changes need confirmation first; declining the popup keeps the current view.
            if (DataHasChanged)
            {
                PopupCreator.ShowSimplePopup(
                    new PopupOptions(
                        "Achtung",
                        "Es liegen nicht gespeicherte Änderungen vor. Diese Änderungen werden verworfen. Fortfarhen?",
                        "Ja, Änderungen verwerfen",
                        "Nein, nicht fortfahren",
                        () => ShowReportView(srw)));
            }
            else
            {
                ShowReportView(srw);
            }
        }

        private void ShowReportView(SingleReportWrapper srw)
        {
            // Ids stay zero when absent. A report with no Id therefore opens its edit view with
            // SingleReportId zero, which in the internal contact view model means new mode.
            int reportId = 0;
            int singleReportId = 0;

            if (srw.Report.Id.HasValue) singleReportId = srw.Report.Id.Value;
            if (TravelReport.Id.HasValue) reportId = TravelReport.Id.Value;

            // Each type check is independent, and only customer contact reports pass a CustomerId.
            // A report matching none of the three types navigates nowhere.
            if (srw.Report is CustomerContactReport)
            {
                NavigateTo<NewCustomerContactReportViewModel, NewCustomerContactReportViewModel.Parameter>(
                    new NewCustomerContactReportViewModel.Parameter
                    {
                        CustomerId = srw.CustomerId,
                        ReportId = reportId,
                        SingleReportId = singleReportId
                    });
            }

            if (srw.Report is InterestReport)
            {
                NavigateTo<NewInterestReportViewModel, NewInterestReportViewModel.Parameter>(
                    new NewInterestReportViewModel.Parameter
                    {
                        ReportId = reportId,
                        SingleReportId = singleReportId
                    });
            }
            if (srw.Report is InternalContactReport)
            {
                NavigateTo<NewInternalContactReportViewModel, NewInternalContactReportViewModel.Parameter>(
                    new NewInternalContactReportViewModel.Parameter
                    {
                        ReportId = reportId,
                        SingleReportId = singleReportId
                    });
            }
        }

        /// <summary>
        /// Only customer contact and interest reports have a detail view here; other report types
        /// do nothing.
        /// </summary>
        public void ShowDetailView(SingleReportWrapper srw)
        {
            string customerId = srw.CustomerId;

            if (srw.Report is CustomerContactReport)
            {
                NavigateTo<Customers.CustomerDetailViewModel, Customers.CustomerDetailViewModel.Parameter>(
                    new Customers.CustomerDetailViewModel.Parameter
                    {
                        CustomerId = customerId
                    });
            }

            if (srw.Report is InterestReport)
            {
                NavigateTo<Customers.InterestedPersonDetailViewModel,
                    Customers.InterestedPersonDetailViewModel.Parameter>(
                    new Customers.InterestedPersonDetailViewModel.Parameter
                    {
                        InterestedPersonId = customerId
                    });
            }
        }

        /// <summary>
        /// Raises SalesManagerModeDeactivated after the base handling and then closes this view.
        /// </summary>
        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();

            SalesManagerModeDeactivated?.Invoke(this, EventArgs.Empty);
            Close(this);
        }

        private IMvxCommand _saveTravelReportCommand;

        public IMvxCommand SaveTravelReportCommand => _saveTravelReportCommand ?? (_saveTravelReportCommand = new MvxCommand(SaveTravelReport));

        private async void SaveTravelReport()
        {
            await SaveTravelReport(true);
        }

        /// <summary>
        /// Saving happens only when the service holds a pending travel report; otherwise the flags
        /// are reset and the view closes if requested. A null result from the service shows an
        /// error popup and keeps the view open. The close flag is also passed to the service.
        /// </summary>
        private async Task SaveTravelReport(bool close)
        {
            IsSaving = true;
            LoadingMessage = "wird gespeichert...";

            if (_travelReportService.PendingReport != null)
            {
                var res = await _travelReportService.SaveTravelReport(_travelReportService.PendingReport, close);
                if (res == null)
                {
                    IsSaving = false;
                    LoadingMessage = String.Empty;
                    PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Der Reisebericht konnte nicht gespeichert werden."));
                    return;
                }
            }

            IsSaving = false;
            LoadingMessage = String.Empty;
            if (close) Close(this);
        }

        public event EventHandler SalesManagerModeDeactivated;
    }
}

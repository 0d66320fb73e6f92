/*
 * Shows the route of a travel report. The report's single reports for its date and author are
 * turned into customer stops and map locations, and routes loaded for the report are handed to the
 * base tour view model for calculation. Prepare stores the report id, Initialize loads and checks
 * the report, and InitLocations fills Customers and Locations while calculation is stopped. Route
 * changes from the view arrive through UpdateRoutesCommand and are persisted against the report
 * unless editing mode is on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Reports;
using MisaNor.Core.Wrapper.Tours;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Tours
{
    public class TravelReportTourViewModel : BaseTourViewModel, IMvxViewModel<TravelReportTourViewModel.Parameter>
    {

        #region Properties
        
        public class Parameter
        {
            public string ReportId { get; internal set; }
        }

        private readonly ITravelReportService _travelReportService;
        private readonly ISingleReportService _singleReportService;
        private ObservableCollection<SingleReportWrapper> _singleReports;
        private TravelReport _travelReport;
        private bool _showCollapsed;
        private string _title;

        public bool ShowCollapsed
        {
            get { return _showCollapsed; }
            set
            {
                _showCollapsed = value;
                RaisePropertyChanged(() => ShowCollapsed);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public ICommand UpdateRoutesCommand
        {
            get
            {
                // The command is created on first access and reused afterwards, so bindings keep
                // the same instance.
                return _updateRoutesCommand = _updateRoutesCommand ?? new MvxCommand<List<Route>>(DoUpdateRoutesCommand);
            }
        }

        /// <summary>
        /// Routes is updated in every case, but it is saved to the report only outside editing
        /// mode. While editing, the new routes exist only in memory.
        /// </summary>
        protected async void DoUpdateRoutesCommand(List<Route> routes)
        {
            Routes = routes;
            if (!IsEditingModeActive)
            {
                await TourService.SaveRoutesForTravelReport(_travelReport.Id, routes);
            }
        }

        public Parameter NavigationParameter { get; private set; }
        #endregion

        #region Constructors

        public TravelReportTourViewModel(
            ITourService tourService,
            IPopupCreator popupCreator,
            ILocationService locationService,
            IOrderService orderService,
            IUserService userService,
            ITravelReportService travelReportService,
            ISingleReportService singleReportService,
            IMvxNavigationService navigationService)
            : base(tourService, popupCreator, locationService, orderService, userService, navigationService)
        {
            _travelReportService = travelReportService;
            _singleReportService = singleReportService;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            var reportId = NavigationParameter.ReportId;
            // A pending report from the travel report service takes precedence. ReportId is parsed
            // and the report fetched only when there is none.
            _travelReport = _travelReportService.PendingReport ?? await _travelReportService.GetTravelReportById(int.Parse(reportId));
            // When no report is found, an error is logged, a popup whose OK action closes this
            // view is shown, and initialization stops.
            if (_travelReport == null)
            {
                Logger.Log($"Kann id {reportId} nicht parsen.", Severity.Error);
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    $"Der Reisebericht mit der Id {reportId} konnte nicht geladen werden", "OK", null, () => Close(this),
                    null), false);
                return;
            }

            SetTitle();

            // The permission check runs after the title is set but before any single reports or
            // routes are loaded. The message shows the current user's district id next to the
            // report and author ids.
            if (!UserService.UserCanReadUserData(_travelReport.CreatingUserId))
            {
                var message = $"Der Benutzer [Id={UserService.CurrentUser.DistrictId}] versucht den Bericht [Id={_travelReport.Id}] von Benutzer [Id={_travelReport.CreatingUserId}] zu öffnen";
                throw new UnauthorizedAccessException(message);
            }
            // This must be assigned before InitLocations, which iterates this collection.
            _singleReports = await _singleReportService.GetSingleReportsByDate(_travelReport.Date, _travelReport.CreatingUser);
            await InitLocations(_travelReport);
            UserAddress = _travelReport.CreatingUser.Address;
            // Routes are fetched with the base class's RouteOption. Calculation restarts only
            // after customers, locations, user address and routes are all set.
            Routes = await TourService.GetRoutesByTravelReport(_travelReport, RouteOption);
            FireStartCalculation();
        }

        private void SetTitle()
        {
            if (_travelReport == null) return;

            // The title is the current culture's day name followed by the date as two-digit day,
            // two-digit month and four-digit year, separated by dots.
            var date = $"{_travelReport.Date:dd.MM.yyyy}";
            var dtfi = System.Globalization.CultureInfo.CurrentCulture;
            var day = dtfi.DateTimeFormat.GetDayName(_travelReport.Date.DayOfWeek);
            Title = $"Reisebericht für {day}, {date}";
        }

        public async Task InitLocations(TravelReport travelReport)
        {
            // Route calculation is stopped before Customers and Locations are replaced, and
            // Initialize restarts it afterwards.
            FireStopCalculation();
            // All locations are fetched once so that addresses carrying only a LocationId can be
            // resolved without a lookup per report.
            var allLocations = await LocationService.GetAllLocations();
            var locations = new List<Location>();
            var customers = new ObservableCollection<CustomerTourWrapper>();

            foreach (var singleReport in _singleReports)
            {
                var ccr = singleReport.Report as CustomerContactReport;
                var icr = singleReport.Report as InternalContactReport;
                var ir = singleReport.Report as InterestReport;

                Location location = null;
                CustomerTourWrapper customerTourWrapper = null;

                // Contact reports take the location from the address itself first and fall back to
                // the LocationId lookup.
                if (ccr != null)
                {
                    location = ccr.Address.Location ?? allLocations.FirstOrDefault(item => item.Id == ccr.Address.LocationId);
                    customerTourWrapper = new CustomerTourWrapper(singleReport.Index, new Customer { Address = ccr.Address });
                }
                else if (icr != null)
                {
                    location = icr.Address.Location ?? allLocations.FirstOrDefault(item => item.Id == icr.Address.LocationId);
                    customerTourWrapper = new CustomerTourWrapper(singleReport.Index, new Customer { Address = icr.Address });
                }
                else if (ir != null)
                {
                    // Interest reports prefer the interested person's address over the customer's.
                    // With neither, the report is skipped with a warning and adds no stop.
                    Address address = null;
                    if (ir.InterestedPerson != null)
                    {
                        address = ir.InterestedPerson.Address;
                    }
                    else if (ir.Customer != null)
                    {
                        address = ir.Customer.Address;
                    }

                    if (address == null)
                    {
                        Logger.Log($"ReportId={ir.Id}; InterestPersonId={ir.InterestedPersonId}; CustomerId={ir.CustomerId}; address == null", Severity.Warning);
                        continue;
                    }

                    // Unlike the contact reports, no LocationId lookup happens here, so an address
                    // without a Location adds a customer but no map location.
                    location = address.Location;
                    customerTourWrapper = new CustomerTourWrapper(singleReport.Index, new Customer { Address = address });

                    address = null;
                }

                // Null locations are dropped while their customers are kept, so Locations can hold
                // fewer entries than Customers.
                if (location != null) locations.Add(location);
                if (customerTourWrapper != null) customers.Add(customerTourWrapper);

                location = null;
                customerTourWrapper = null;
            }
            this.Customers = customers;
            Locations = locations;
        }

        private ICommand _updateRoutesCommand;

        #endregion

    }
}

/*
 * Shows the contact reports for a date range, optionally limited to one selected customer, with
 * three switches for which kinds of report to include. Prepare copies the navigation parameter
 * into the bindable properties. ViewInitialized then starts InitAsync, which fetches report
 * templates from the single-report service, stores them as the unfiltered items of a
 * FilterFunctions instance and publishes the searched result to Reports. Search text and header
 * clicks re-run the search on the cached list. A customer change or deselecting the minor user
 * reloads from the service. Clicking an entry loads its travel report and opens the report detail.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Reports;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Reports.Management;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Reports
{
    public class ContactReportManagementViewModel : BaseCustomerNavigationViewModel, IMvxViewModel<ContactReportManagementViewModel.Parameter>
    {
        private readonly ISingleReportService _singleReportService;
        private readonly ITravelReportService _travelReportService;

        /// <summary>
        /// Starts as an empty Parameter so it can be read before Prepare runs; its dates then hold
        /// DateTime.MinValue and every switch is false.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public ContactReportManagementViewModel(ICustomerService customerService, IPopupCreator popupCreator, IUserService userService, ISingleReportService singleReportService, ITravelReportService travelReportService, IMvxNavigationService navigationService)
            : base(customerService, popupCreator, userService, navigationService)
        {
            _singleReportService = singleReportService;
            _travelReportService = travelReportService;
            Title = "Kontaktberichte";
        }

        /// <summary>
        /// MvvmCross calls Prepare before the view appears; it only copies values, and the actual
        /// loading starts later from ViewInitialized.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;

            // Shows the loading state straight away; InitAsync clears it in its finally block once
            // loading succeeds or fails.
            IsLoading = true;

            DateFrom = NavigationParameter.From;
            DateTo = NavigationParameter.To;
            ShowCustomerContactReports = NavigationParameter.ShowCustomerContactReports;
            ShowInterestedPersonReports = NavigationParameter.ShowInterestedPersonReports;
            ShowInternalContactReports = NavigationParameter.ShowInternalContactReports;
        }

        private ObservableCollection<ContactReportManagementTemplate> _reports;

        public ObservableCollection<ContactReportManagementTemplate> Reports
        {
            get => _reports;
            set
            {
                _reports = value;
                RaisePropertyChanged(() => Reports);
            }
        }

        private bool _showEmptyReportsNote;

        public bool ShowEmptyReportsNote
        {
            get => _showEmptyReportsNote;
            set
            {
                _showEmptyReportsNote = value;
                RaisePropertyChanged(() => ShowEmptyReportsNote);
            }
        }

        private string _searchString;

        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }

        /// <summary>
        /// Set by InitAsync from the loaded templates, not by the user.
        /// </summary>
        private bool _showDistricts;

        public bool ShowDistricts
        {
            get => _showDistricts;
            set
            {
                _showDistricts = value;
                RaisePropertyChanged(() => ShowDistricts);
            }
        }

        private DateTime _dateFrom;

        /// <summary>
        /// The setter only raises the change; a new date takes effect at the next InitAsync, which
        /// reads DateFrom and DateTo when calling the service.
        /// </summary>
        public DateTime DateFrom
        {
            get => _dateFrom;
            set
            {
                _dateFrom = value;
                RaisePropertyChanged(() => DateFrom);
            }
        }

        private DateTime _dateTo;

        public DateTime DateTo
        {
            get => _dateTo;
            set
            {
                _dateTo = value;
                RaisePropertyChanged(() => DateTo);
            }
        }

        private string _selectedDistrictId;

        public string SelectedDistrictId
        {
            get => _selectedDistrictId;
            set
            {
                _selectedDistrictId = value;
                RaisePropertyChanged(() => SelectedDistrictId);
            }
        }

        private bool _showInterestedPersonReports;

        public bool ShowInterestedPersonReports
        {
            get => _showInterestedPersonReports;
            set
            {
                _showInterestedPersonReports = value;
                RaisePropertyChanged(() => ShowInterestedPersonReports);
            }
        }

        private bool _showInternalContactReports;

        public bool ShowInternalContactReports
        {
            get => _showInternalContactReports;
            set
            {
                _showInternalContactReports = value;
                RaisePropertyChanged(() => ShowInternalContactReports);
            }
        }

        private bool _showCustomerContactReports;

        public bool ShowCustomerContactReports
        {
            get => _showCustomerContactReports;
            set
            {
                _showCustomerContactReports = value;
                RaisePropertyChanged(() => ShowCustomerContactReports);
            }
        }

        #region DeselectCustomerCommand

        private MvxCommand _deselectCustomerCommand;

        public ICommand DeselectCustomerCommand
        {
            get
            {
                _deselectCustomerCommand = _deselectCustomerCommand ?? new MvxCommand(DeselectCustomer);
                return _deselectCustomerCommand;
            }
        }

        /// <summary>
        /// Clears the selected customer, so InitAsync passes null as the customer argument to the
        /// service.
        /// </summary>
        private void DeselectCustomer()
        {
            CustomerAssortment = null;
        }
        #endregion

        #region Filter

        /// <summary>
        /// Holds the last loaded report list and the active search string, so filtering never calls
        /// the service again.
        /// </summary>
        private readonly FilterFunctions<ContactReportManagementTemplate> _filterFunctions = new FilterFunctions<ContactReportManagementTemplate>();

        private MvxCommand<string> _filterCommand;

        public ICommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(Filter);
                return _filterCommand;
            }
        }

        /// <summary>
        /// Stores the search text and re-applies it to the list already in memory.
        /// </summary>
        private void Filter(string search)
        {
            _filterFunctions.ActiveSearchString = search;
            FilterAndSearch();
        }
        #endregion

        #region Functions

        public void ViewInitialized()
        {
            // Loading runs fire-and-forget, so the view is not blocked; errors are handled inside
            // InitAsync itself.
            InitAsync().FireAndForget();
        }

        public async Task InitAsync()
        {
            IsLoading = true;

            try
            {
                // CustomerAssortment?.MainCustomer yields null when no customer is selected; the
                // three switches pass straight through.
                var reports = await _singleReportService.GetContactReportTemplates(DateFrom, DateTo, CustomerAssortment?.MainCustomer, ShowCustomerContactReports, ShowInterestedPersonReports, ShowInternalContactReports);

                // True if at least one template asks for districts; an empty result gives false.
                ShowDistricts = reports.FirstOrDefault(item => item.ShowDistricts) != null;

                // The cached list is replaced before searching, so the current search text is
                // applied to the new data.
                _filterFunctions.SetUnfilteredItems(reports);

                FilterAndSearch();
            }
            catch (Exception e)
            {
                // Both message and stack trace are logged, then a German error popup is shown;
                // Reports keeps its previous content.
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);

                ShowErrorMessage("Fehler", "Die Berichte können nicht geladen werden. Versuchen Sie es später erneut.");
            }
            finally
            {
                // Runs after success and after the caught error alike, so the loading state never
                // stays on.
                IsLoading = false;
            }
        }

        protected override void RaiseCustomerAssortmentChanged()
        {
            // The base handling runs first, then the list is reloaded for the new customer without
            // awaiting the load.
            base.RaiseCustomerAssortmentChanged();

            InitAsync().FireAndForget();
        }

        private void FilterAndSearch()
        {
            // Assigning the result through the Reports setter raises one change for the whole
            // list.
            Reports = _filterFunctions.Search(_filterFunctions.SearchContactReportManagementTemplate);
        }

        /// <summary>
        /// A header and an entry are tested separately; an item that is neither does nothing.
        /// </summary>
        public async Task ListItemClicked(ContactReportManagementTemplate clickedItem)
        {
            if (clickedItem is ContactReportManagementHeader header)
            {
                // Toggles the header and rebuilds the list so it reflects the header's new open
                // state.
                header.IsOpen = !header.IsOpen;
                FilterAndSearch();
            }

            if (clickedItem is ContactReportManagementEntry entry)
            {
                IsMandatoryLoading = true;

                try
                {
                    // If the entry has no Report, null is passed to the travel report service.
                    var travelReport = await _travelReportService.GetTravelReport(entry.Report?.Report);

                    // The loaded travel report is attached to the detail command, which is then
                    // executed with the entry's report.
                    Command.Create<ShowReportDetailCommand>().ForTravelReport(travelReport).Execute(entry.Report);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    Logger.Error(e.StackTrace);

                    ShowErrorMessage("Fehler", "Der Bericht kann nicht angezeigt werden. Versuchen Sie es später erneut.");
                }

                // Reached after success and after the caught error, because the catch block
                // handles every exception.
                IsMandatoryLoading = false;
            }
        }
        #endregion

        #region Base Overrides

        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();

            // After the base deselects the minor user, the reports are loaded again.
            InitAsync().FireAndForget();
        }

        protected override void DoGoBackCommand()
        {
            base.DoGoBackCommand();

            // Clears the cache after the base has handled going back.
            SendClearCache();
        }
        #endregion

        /// <summary>
        /// Setters are internal, so only code in this assembly can fill the parameter before
        /// navigating here.
        /// </summary>
        public class Parameter
        {
            public DateTime From { get; internal set; }
            public DateTime To { get; internal set; }
            public bool ShowCustomerContactReports { get; internal set; }
            public bool ShowInterestedPersonReports { get; internal set; }
            public bool ShowInternalContactReports { get; internal set; }
        }
    }
}

/*
 * Screen listing all holiday requests. Navigation passes a Parameter to Prepare, then Initialize
 * loads every request wrapper from the holiday service and checks whether CSV export is offered.
 * Its commands open the new-request screen, open a request's detail screen, open the backend web
 * UI at the vacation location, or export one month through the CSV export service.
 * ShowEmptyHolidayRequestsNote is derived from the loaded list and IsLoading, and is raised
 * whenever the list is replaced. The two sync-state arrays pair each status with its display text
 * by position.
 */
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.WebInterface;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Holidays.Models;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Holidays;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Holidays
{
    /// <summary>
    /// MvvmCross calls Prepare with the navigation Parameter before Initialize runs.
    /// </summary>
    public class HolidayManagementViewModel : BaseNavigationViewModel, IMvxViewModel<HolidayManagementViewModel.Parameter>
    {
        #region Parameter
        public class Parameter
        {
            public bool OnlyOpenRequests { get; internal set; }
        }
        #endregion

        private readonly IHolidayService _holidayService;

        #region alt
        private List<HolidayRequestWrapper> _holidayRequests;

        public List<HolidayRequestWrapper> HolidayRequests
        {
            get => _holidayRequests;
            set
            {
                _holidayRequests = value;
                RaisePropertyChanged(() => HolidayRequests);
                // The empty-note flag is computed from this list, so bindings must hear of it
                // whenever the list changes.
                RaisePropertyChanged(() => ShowEmptyHolidayRequestsNote);
            }
        }

        public bool ShowEmptyHolidayRequestsNote
        {
            get
            {
                // Returns false while loading, so the note shows only once loading is over and the
                // list is null or empty.
                if (IsLoading) return false;
                return HolidayRequests == null || HolidayRequests.Count == 0;
            }
        }

        /// <summary>
        /// Kept in the same order as _syncStateDescription: index i of one array matches index i of
        /// the other.
        /// </summary>
        private readonly SynchronizationStatus[] _syncStateTypes = new SynchronizationStatus[] {
            SynchronizationStatus.Inserted,
            SynchronizationStatus.Pending,
            SynchronizationStatus.Updated
        };
        public SynchronizationStatus[] SyncStateTypes => _syncStateTypes;

        public string[] _syncStateDescription = new string[]
        {
            SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Inserted),
            SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Pending),
            SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Updated)
        };

        public string[] SyncStateDescription => _syncStateDescription;
        #endregion

        private IMvxCommand _onNewHolidayRequestClickCommand;
        private IMvxCommand _openWebViewCommand;
        private IMvxCommand _exportHolidaysAsCsvCommand;
        private IMvxCommand _showHolidayDetailCommand;

        /// <summary>
        /// Each command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public IMvxCommand OnNewHolidayRequestClickCommand => _onNewHolidayRequestClickCommand ??
                                                              (_onNewHolidayRequestClickCommand =
                                                                  new MvxCommand(OnNewHolidayRequestClick));

        public IMvxCommand OpenWebViewCommand => _openWebViewCommand ?? (_openWebViewCommand = new MvxAsyncCommand(OpenWebView));

        private Task OpenWebView()
        {
            return _openWebUIService.OpenBackendUI(WebUILocation.Vacation);
        }

        private readonly IHolidayCsvExportService _holidayCsvExportService;
        private bool _canExportCsv;
        private readonly IOpenWebUIService _openWebUIService;

        #region HolidayCsv
        /// <summary>
        /// Async command whose parameter is bound as a MonthAndYearForCsvExport and passed to
        /// ExportHolidaysAsCsv.
        /// </summary>
        public IMvxCommand ExportHolidaysAsCsvCommand => _exportHolidaysAsCsvCommand ?? (_exportHolidaysAsCsvCommand = new MvxAsyncCommand<MonthAndYearForCsvExport>(ExportHolidaysAsCsv));

        public bool CanExportCsv
        {
            get => _canExportCsv;
            set
            {
                // Skips the change notification when the value is unchanged.
                if (_canExportCsv == value)
                {
                    return;
                }

                _canExportCsv = value;
                RaisePropertyChanged(() => CanExportCsv);
            }
        }
        #endregion

        private Task ExportHolidaysAsCsv(MonthAndYearForCsvExport monthAndYear)
        {
            return _holidayCsvExportService.DownloadAndSavePdf(monthAndYear);
        }

        private void OnNewHolidayRequestClick()
        {
            this.ShowViewModel<NewHolidayRequestViewModel>();
        }

        public IMvxCommand ShowHolidayDetailCommand => _showHolidayDetailCommand ??
                                                           (_showHolidayDetailCommand =
                                                               new MvxCommand<HolidayRequestWrapper>(ShowHolidayDetail));

        public Parameter NavigationParameter { get; private set; }

        private void ShowHolidayDetail(HolidayRequestWrapper wrapper)
        {
            // The detail screen receives the request Id as a string in its Parameter.
            this.NavigateTo<HolidayRequestDetailViewModel, HolidayRequestDetailViewModel.Parameter>(
                new HolidayRequestDetailViewModel.Parameter() { Id = wrapper.Request.Id.ToString() }
            );
        }

        public HolidayManagementViewModel(IPopupCreator popupCreator, IUserService userService, IHolidayService holidayService, IHolidayCsvExportService holidayCsvExportService, IOpenWebUIService openWebUIService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _holidayService = holidayService;
            Title = "Urlaubsplanung";
            _holidayCsvExportService = holidayCsvExportService;
            _openWebUIService = openWebUIService;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            // Base initialization and Init run before loading, so the request list is fetched only
            // after the screen is set up.
            await base.Initialize();
            Init();
            HolidayRequests = await _holidayService.GetAllHolidayRequestWrappers();
            RaisePropertyChanged(() => ShowEmptyHolidayRequestsNote);
            // With no export service injected, export stays disabled.
            CanExportCsv = _holidayCsvExportService?.CanExportData() ?? false;
        }

        public void ShowWrongDateSelectedPopup()
        {
            PopupCreator.Alert("Achtung", "Kein gültiges Datum gewählt! Anträge konnten nicht exportiert werden");
        }
    }
}

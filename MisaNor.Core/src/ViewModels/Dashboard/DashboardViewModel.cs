using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Application;
using MisaNor.Core.Commands.Users;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Update;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.CustomerConditions;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.Core.ViewModels.Media;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.ViewModels.Seminars;
using MisaNor.Core.ViewModels.Statistics;
using MisaNor.Core.ViewModels.Synchronization;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.ViewModels.Users;
using MisaNor.Core.Wrapper.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Dashboard {
    public class DashboardViewModel : BaseNavigationViewModel, IMvxViewModel<DashboardViewModel.Parameter> {
        /// <summary>
        /// Enthält die Navigationselemente.
        /// </summary>
        private IList<NavigationItem> _navigationItems;

        /// <summary>
        /// Enthält die wartenden Benutzereingaben.
        /// </summary>
        private ObservableCollection<IndicationWrapper> _pendingUserIndicationItems;

        private const string CurrentTourConstant = "Aktuelle Tour";

        private List<MisaNor.Core.Models.Tours.Tour> _tours;
        private readonly IUserIndicationService _userIndicationService;
        private readonly ITourService _tourService;
        private readonly IUpdateService _updateService;
        private readonly IOrderService _orderService;
        private readonly ISeminarOrderService _seminarOrderService;
        private readonly IMvxNavigationService _navigationService;
        private IMvxCommand _switchToViewCommand;
        private IMvxCommand _pendingUserIndicationClickedCommand;
        private MvxCommand<int?> _currentTourCommand;

        public static bool IsVisible { get; set; }

        public class Parameter {
            public bool CheckUpdate { get; internal set; }
        }
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        /// <summary>
        /// Enthält die Navigationselemente.
        /// </summary>
        public IList<NavigationItem> NavigationItems {
            get {
                return _navigationItems;
            }

            set {
                _navigationItems = value;
                RaisePropertyChanged(() => NavigationItems);
            }
        }

        public ObservableCollection<IndicationWrapper> PendingUserIndicationItems {
            get {
                return _pendingUserIndicationItems;
            }

            set {
                _pendingUserIndicationItems = value;
                RaisePropertyChanged(() => PendingUserIndicationItems);
                RaisePropertyChanged(() => PendingUserIndicationItemsLoaded);
            }
        }

        public List<Tour> Tours {
            get {
                return _tours;
            }

            set {
                _tours = value;
                RaisePropertyChanged(() => Tours);
            }
        }

        /// <summary>
        /// Gibt an, ob die wartenden Benutzereingaben geladen sind.
        /// </summary>
        public bool PendingUserIndicationItemsLoaded {
            get { return _pendingUserIndicationItems != null; }
        }

        public event EventHandler ToursLoaded;

        #region Constructor

        public DashboardViewModel(IUserIndicationService userIndicationService, ITourService tourService,
            IPopupCreator popupCreator, IUpdateService updateService, IUserService userService, IOrderService orderService,
            ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService) {

            _navigationService = navigationService;
            _userIndicationService = userIndicationService;
            _orderService = orderService;
            _seminarOrderService = seminarOrderService;
            _tourService = tourService;
            _updateService = updateService;

            Title = "Nordlicht Außendienst DE";
            if(GlobalConstants.SystemType == SystemType.QsSystem) {
                Title += " (QS)";
            } else if(GlobalConstants.SystemType == SystemType.TestSystem) {
                Title += " (DEV)";
            } else if(GlobalConstants.SystemType == SystemType.Localhost) {
                Title += " (LOCALHOST)";
            } 

            #if DEBUG
            Title = "Nordlicht Außendienst DE (debug)";
            #endif
        }

        public void Prepare(Parameter parameter) {
            NavigationParameter = parameter;
        }

        #endregion

        #region Lifecycle

        public override async Task Initialize() {
            await base.Initialize();

            Init();

            NavigationItems = CreateNavigationItems();

            await LoadIndicationItems();
            await LoadTours();

            await _updateService.CheckIfUpdateAvailable(false, ReloadIndications);
        }

        private async void ReloadIndications() {
            await LoadIndicationItems();
        }

        /// <summary>
        /// Lädt die Indikationen neu.
        /// </summary>
        /// <returns>The indication items.</returns>
        private async Task LoadIndicationItems() {
            // Load pending orders and seminar orders first, to update notifications in Dashboard
            await _orderService.ShowOpenOrders();
            await _seminarOrderService.ShowOpenOrders();

            await _userIndicationService.GetAllMessages();
            IEnumerable<Indication> indications = await _userIndicationService.LoadPendingIndications();

            ObservableCollection<IndicationWrapper> temp = new ObservableCollection<IndicationWrapper>();
            foreach(Indication indication in indications) {
                temp.Add(new IndicationWrapper(indication));
            }

            PendingUserIndicationItems = temp;
        }

        /// <summary>
        /// Lädt die Touren neu.
        /// </summary>
        private async Task LoadTours() {
            User user = UserService.IsSalesManagerModeActive ? UserService.CurrentMinorUser : UserService.CurrentUser;
            Tours = await _tourService.GetAllTours(user);

            ToursLoaded?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Erstellt die Liste der möglichen Navigationen.
        /// </summary>
        private IList<NavigationItem> CreateNavigationItems() {
            List<NavigationItem> navigationItems = new List<NavigationItem>() {
                new NavigationItem(CurrentTourConstant, "/Assets/dashboard/dashboard_tour.png", typeof(CurrentTourViewModel), null),
                new NavigationItem("Auftragserfassung", "/Assets/dashboard/dashboard_orderrecord.png", typeof(RecordOrderViewModel)),
                new NavigationItem("Auftragsübersicht", "/Assets/dashboard/dashboard_orderoverview.png", typeof(OrderManagementViewModel)),
                new NavigationItem("Kundenübersicht", "/Assets/dashboard/dashboard_customer.png", typeof(CustomerManagementViewModel)),
                new NavigationItem("Artikelübersicht", "/Assets/dashboard/dashboard_article.png", typeof(ArticleManagementViewModel)),
                new NavigationItem("Datenabgleich", "/Assets/dashboard/dashboard_dataupdate.png", typeof(SynchronizationViewModel)),
                new NavigationItem("Interessenten", "/Assets/dashboard/dashboard_interestedparties.png", typeof(InterestedPersonsManagementViewModel)),
                new NavigationItem("Kundenkonditionen", "/Assets/dashboard/dashboard_conditions.png", typeof(CustomerGroupConditionsViewModel)),
                new NavigationItem("Kontaktberichte", "/Assets/dashboard/dashboard_contactreport.png", typeof(ContactReportManagementViewModel)),
                new NavigationItem("Reiseberichte", "/Assets/dashboard/dashboard_travelreports.png", typeof(TravelReportManagementViewModel)),
                new NavigationItem("Monatsberichte", "/Assets/dashboard/dashboard_reports.png", typeof(MonthlyReportManagementViewModel)),
                new NavigationItem("Tourenverwaltung", "/Assets/dashboard/dashboard_toursettings.png", typeof(TourManagementViewModel)),
                new NavigationItem("Anwenderprofil", "/Assets/dashboard/dashboard_user.png", typeof(UserProfileViewModel)),
                new NavigationItem("Urlaubsplanung", "/Assets/dashboard/dashboard_holiday.png", typeof(HolidayManagementViewModel)),
                new NavigationItem("Umsatzstatistiken", "/Assets/dashboard/dashboard_salesstatistic.png", typeof(SalesStatisticsViewModel)),
                new NavigationItem("Seminare", "/Assets/dashboard/dashboard_seminare.png", typeof(RecordSeminarViewModel))
            };

            NavigationItem[] managerNavigationItems = new NavigationItem[] {
                new NavigationItem("Verkäufergruppen", "/Assets/dashboard/dashboard_usersettings.png", typeof(UserManagementViewModel)),
                new NavigationItem("Verkäufer-\nkontingente", "/Assets/dashboard/dashboard_quota.png", typeof(UserContingentManagementViewModel))
            };

            // Optional item for sales manager or admins
            if(UserService.CurrentUser != null && (UserService.CurrentUser.IsSalesManager || UserService.CurrentUserIsAdmin)) {
                navigationItems = navigationItems.Concat(managerNavigationItems).ToList();
            }

            navigationItems.Add(new NavigationItem("Medien", "/Assets/dashboard/dashboard_media.png", typeof(MediaViewModel)));

            return navigationItems;
        }

        protected override async void DeselectMinorUser() {
            base.DeselectMinorUser();

            await LoadTours();
            await LoadIndicationItems();
        }

        /// <summary>
        /// Wechselt in die jeweilige View.
        /// </summary>
        public IMvxCommand SwitchToViewCommand => _switchToViewCommand ?? (_switchToViewCommand =
                                                      new MvxCommand<NavigationItem>(DoSwitchToView));

        private async void DoSwitchToView(NavigationItem item) {
            await _navigationService.Navigate(item.ViewModel);
        }

        public IMvxCommand SwitchToPendingUserIndicationViewCommand =>
        _pendingUserIndicationClickedCommand ??
        (_pendingUserIndicationClickedCommand =
            new ShowViewForIndicationCommand(PopupCreator, this));

        /// <summary>
        /// Setzt die aktuelle Tour.
        /// </summary>
        public ICommand CurrentTourCommand {
            get {
                _currentTourCommand = _currentTourCommand ?? new MvxCommand<int?>(SetCurrentTour);
                return _currentTourCommand;
            }
        }

        private async void SetCurrentTour(int? id) {
            User user = UserService.IsSalesManagerModeActive ? UserService.CurrentMinorUser : UserService.CurrentUser;
            bool success = await _tourService.SetCurrentTour(id, user);

            if(success) {
                await _navigationService.Navigate<CurrentTourViewModel>();
            } else {
                PopupCreator.ShowSimplePopup(
                    new PopupOptions("Fehler", "Die aktuelle Tour konnte nicht gesetzt werden. Versuchen Sie es später erneut."), false);
            }
        }

        public void DoSwitchToOrderManagementView(DateTime dateTime) {
            NavigateTo<OrderManagementViewModel, OrderManagementViewModel.Parameter>(new OrderManagementViewModel.Parameter { MinDate = dateTime });
        }

        public void DoSwitchToCustomerManagementView(string district) {
            NavigateTo<CustomerManagementViewModel, CustomerManagementViewModel.Parameter>(new CustomerManagementViewModel.Parameter { District = district });
        }

        public void DoSwitchToContactReportsManagementView(DateTime from, DateTime to, bool showCustomerContactReports, bool showInterestedPersonReports, bool showInternalContactReports) {
            NavigateTo<ContactReportManagementViewModel, ContactReportManagementViewModel.Parameter>(new ContactReportManagementViewModel.Parameter { From = from, To = to, ShowCustomerContactReports = showCustomerContactReports, ShowInterestedPersonReports = showInterestedPersonReports, ShowInternalContactReports = showInternalContactReports });
        }

        #endregion

        public async Task<bool> ShowCurrentTourDialog(NavigationItem item) {
            bool result = item.Name.Equals(CurrentTourConstant);

            if(result) {
                result = await _tourService.GetCurrentTour() == null;
            }

            return result;
        }

        public bool CheckNavigationElement(NavigationItem data) {
            if(!(data.ViewModel == typeof(TourManagementViewModel) && UserService.CurrentUser.IsSalesManager) || UserService.IsSalesManagerModeActive) {
                return true;
            } else {
                PopupCreator.ShowSimplePopup(
                    new PopupOptions("Fehler", "Die Tourenverwaltung kann nur mit einem angewählten Benutzer aufgerufen werden."), false);

                return false;
            }
        }

        /// <summary>
        /// Entfernt die Indication.
        /// </summary>
        /// <param name="id">Wert.</param>
        public void RemoveIndication(string id) {
            IndicationWrapper item = PendingUserIndicationItems.FirstOrDefault(i => i.Indication.ObjectTitle == id);
            if(item == null) {
                Logger.Log("Id=" + id + " kann nicht gefunden werden.");

                foreach(var i in PendingUserIndicationItems) {
                    Logger.Log("Title=" + i.Indication.ObjectTitle + "; Message=" + i.Indication.Message);
                }

                return;
            }

            int i2 = PendingUserIndicationItems.IndexOf(item);
            _userIndicationService.SetItemRemoved(item.Indication);
            PendingUserIndicationItems.RemoveAt(i2);
        }

        public override async void BecameVisible(object state = null) {
            base.BecameVisible(state);
            IsVisible = true;

            await LoadTours();
            await _updateService.ShowPendingUpdateMessage();

            IsLoading = false;
        }

        public override void BecameInvisible(object state = null) {
            base.BecameInvisible(state);
            IsVisible = false;
        }

    }
}

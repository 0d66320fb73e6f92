/*
 * Loads a tour's customers, locations, routes and district user address into bindable state for a
 * tour map view, and writes location and route updates from that view back to the services.
 * Setting CurrentTour triggers the whole asynchronous load, bracketed by the StopRouteCalculation
 * and StartRouteCalculation events. Adding customers to the Customers collection renumbers them,
 * rebuilds Locations from their addresses and switches on editing mode. Editing mode stops later
 * location and route updates from being saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.Core.Models.Common;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.ViewModels.Tours
{
    public class BaseTourViewModel : BaseNavigationViewModel
    {
        #region fields
        
        /// <summary>
        /// Backing field read by Title and LoadTourInformations; null means no tour is loaded.
        /// </summary>
        private Tour _currentTour;
        private ObservableCollection<CustomerTourWrapper> _customers;
        private List<Location> _locations;
        private CustomerTourWrapper _selectedCustomer;
        private Address _userAddress;
        private List<Route> _routes;
        private RouteOption _routeOption;


        /// <summary>
        /// Services kept protected so derived view models can reach them directly.
        /// </summary>
        protected readonly ITourService TourService;
        protected readonly IPopupCreator PopupCreator;
        protected readonly ILocationService LocationService;
        protected readonly IOrderService OrderService;


        #endregion


        #region properties

        /// <summary>
        /// Yields "Keine Tour geladen" without a tour, otherwise the tour identifier and
        /// description joined by one space.
        /// </summary>
        public string Title
        {
            get
            {
                var title = "Keine Tour geladen";
                if (_currentTour != null)
                {
                    title = _currentTour.TourIdentifier + " " + _currentTour.Description;
                }
                return title;
            }
        }

        public Tour CurrentTour
        {
            get { return _currentTour; }
            // IsEditable is first set from whether the tour's district matches the current user's
            // district. LoadTourInformations runs asynchronously and later overwrites it with
            // UserCanWriteUserData, so the setter returns before the data has arrived.
            set
            {
                _currentTour = value;
                IsEditable = value != null && value.DistrictId == UserService?.CurrentUser?.DistrictId;
                LoadTourInformations();
                base.RaisePropertyChanged(() => CurrentTour);
                base.RaisePropertyChanged(() => Title);
            }
        }

        public ObservableCollection<CustomerTourWrapper> Customers
        {
            get { return _customers; }
            // Moves the CollectionChanged subscription from the old collection to the new one, so
            // replacing or nulling the list leaves no handler on a discarded collection.
            set
            {
                if(_customers != null)
                    _customers.CollectionChanged -= CustomersOnCollectionChanged;
                _customers = value;
                if(_customers != null)
                    _customers.CollectionChanged += CustomersOnCollectionChanged;
                base.RaisePropertyChanged(() => this.Customers);
            }
        }

        public List<Location> Locations
        {
            get { return _locations;}
            set
            {
                _locations = value;
                base.RaisePropertyChanged(() => Locations);
            }
        }

        public CustomerTourWrapper SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                _selectedCustomer = value;
                base.RaisePropertyChanged(() => SelectedCustomer);
            }
        }

        public Address UserAddress
        {
            get { return _userAddress; }
            set
            {
                _userAddress = value;
                base.RaisePropertyChanged(() => UserAddress);
            }
        }

        public List<Route> Routes
        {
            get { return _routes; }
            set
            {
                _routes = value;
                base.RaisePropertyChanged(() => Routes);
            }
        }

        public RouteOption RouteOption
        {
            get { return _routeOption; }
            set
            {
                _routeOption = value;
                base.RaisePropertyChanged(() => RouteOption);
            }
        }

        public event EventHandler StartRouteCalculation;
        public event EventHandler StopRouteCalculation;

        /// <summary>
        /// While true, DoUpdateLocationsCommand and DoUpdateRoutesCommand keep their results in
        /// memory only and do not persist them; it is switched on by the first Add to Customers.
        /// </summary>
        protected bool IsEditingModeActive { get; set; }
        #endregion


        #region commands

        private ICommand _updateLocationsCommand;
        public ICommand UpdateLocationsCommand
        {
            get
            {
                _updateLocationsCommand = _updateLocationsCommand ?? new MvxCommand<List<Location>>(DoUpdateLocationsCommand);
                return _updateLocationsCommand;
            }
        }

        /// <summary>
        /// Takes locations reported by the view and flags each customer whose address location id
        /// matches one with usable coordinates. Null customers or addresses are only logged and
        /// keep their previous flag.
        /// </summary>
        private async void DoUpdateLocationsCommand(List<Location> locations)
        {
            // Written to the field directly, so no Locations change notification is raised for
            // these view-supplied values.
            _locations = locations;
            foreach (var customerWrapper in Customers)
            {
                if (customerWrapper?.Customer == null)
                    Logger.Log("customer == null", Severity.Warning);
                else if (customerWrapper.Customer.Address?.Location == null)
                    Logger.Log($"Customer={customerWrapper.Customer.Id}. Adresse oder Location == null", Severity.Warning);
                else
                {
                    var location = Locations.FirstOrDefault(item => 
                        item.Id == customerWrapper.Customer.Address.Location.Id);

                    // Any coordinate farther from zero than double.Epsilon counts, so 0/0 gives
                    // false and 48.1/0 gives true; a location id missing from the list also gives
                    // false.
                    customerWrapper.ValidCoordinates = location != null && (Math.Abs(location.Latitude) > double.Epsilon || Math.Abs(location.Longitude) > double.Epsilon);
                }

            }

            if (!IsEditingModeActive)
            {
                await LocationService.SaveLocations(Locations);
            }
        }

        private MvxCommand<int> _pinTappedCommand;
        public ICommand PinTappedCommand
        {
            get
            {
                _pinTappedCommand = _pinTappedCommand ?? new MvxCommand<int>(DoPinTappedCommand);
                return _pinTappedCommand;
            }
        }

        /// <summary>
        /// Pin indexes are 1-based: 1 selects Customers[0], while 0 or anything above Count clears
        /// the selection.
        /// </summary>
        private void DoPinTappedCommand(int index)
        {
            SelectedCustomer = index < 1 || index > Customers.Count? null : Customers[index - 1];
        }

        private MvxCommand<Location> _userLocationUpdateCommand;
        public ICommand UserLocationUpdateCommand
        {
            get
            {
                _userLocationUpdateCommand = _userLocationUpdateCommand ?? new MvxCommand<Location>(DoUserAddressUpdateCommand);
                return _userLocationUpdateCommand;
            }
        }

        private async void DoUserAddressUpdateCommand(Location location)
        {
            await LocationService.SaveLocation(location);
        }

        private MvxCommand<string> _onErrorCommand;
        public ICommand OnErrorCommand
        {
            get
            {
                _onErrorCommand = _onErrorCommand ?? new MvxCommand<string>(DoOnErrorCommand);
                return _onErrorCommand;
            }
        }

        private void DoOnErrorCommand(string message)
        {
            PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", message));
        }

        private ICommand _updateRoutesCommand;
        public ICommand UpdateRoutesCommand
        {
            get
            {
                _updateRoutesCommand = _updateRoutesCommand ?? new MvxCommand<List<Route>>(DoUpdateRoutesCommand);
                return _updateRoutesCommand;
            }
        }

        /// <summary>
        /// Stores the routes without a change notification and saves them under CurrentTour.Id
        /// unless editing mode is active.
        /// </summary>
        protected async void DoUpdateRoutesCommand(List<Route> routes)
        {
            _routes = routes;

            if (!IsEditingModeActive)
            {
                await TourService.SaveRoutes(CurrentTour.Id, routes);
            }
        }

        #endregion

        public BaseTourViewModel(ITourService tourService,
            IPopupCreator popupCreator,
            ILocationService locationService,
            IOrderService orderService,
            IUserService userService,
            IMvxNavigationService navigationService):base(popupCreator,userService,navigationService)
        {
            TourService = tourService;
            PopupCreator = popupCreator;
            LocationService = locationService;
            OrderService = orderService;
            IsEditingModeActive = false;
        }

        /// <summary>
        /// Reads RouteOption from the user's settings, which LoadTourInformations later passes to
        /// GetRoutesByTour; editing starts disabled until a tour is loaded.
        /// </summary>
        protected override async void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);

            var settings = await UserService.LoadSettings();
            RouteOption = settings.RouteOption;
            IsEditable = false;
        }

        /// <summary>
        /// Route calculation is stopped before any data is replaced and restarted only after
        /// customers, locations, routes, user address and IsEditable are all set. The user whose
        /// address is shown is looked up by the tour's DistrictId.
        /// </summary>
        private async void LoadTourInformations()
        {
            if (CurrentTour == null)
            {
                Logger.Log("CurrentTour == null", Severity.Warning);
                return;
            }

            FireStopCalculation();

            var customers = await TourService.GetTourCustomers(CurrentTour);
            Customers = customers.ToObservableCollection();

            Locations = await TourService.GetTourLocations(CurrentTour);

            Routes = await TourService.GetRoutesByTour(CurrentTour, RouteOption);

            var creatorId = CurrentTour.DistrictId;
            var user = await UserService.GetUserById(creatorId);
            UserAddress = user.Address;

            IsEditable = UserService.UserCanWriteUserData(creatorId);


            FireStartCalculation();

            // Gives every wrapper a back reference to this view model; null entries are skipped.
            for (int i = 0; Customers != null && i < Customers.Count; i++)
            {
                var customer = Customers[i];
                if(customer != null)customer.ViewModel = this;
            }
        }

        /// <summary>
        /// Every change stops route calculation and clears the selection. Only Add rebuilds the
        /// data and restarts calculation, so removals or moves leave calculation stopped.
        /// </summary>
        private void CustomersOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            FireStopCalculation();
            SelectedCustomer = null;

            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    IsEditingModeActive = true;
                    DataHasChanged = true;

                    // Routes are nulled while Locations is rebuilt and then restored, raising a
                    // Routes notification on either side of the Locations one.
                    var route = Routes;

                    Routes = null;
                    
                    var locations = new List<Location>();
                    int count = Customers.Count;
                    for (int i=0; i< count; i++)
                    {
                        // Renumbers from 1 in list order, the same 1-based scheme that
                        // DoPinTappedCommand uses; customers without an address location keep an
                        // index but add no location.
                        Customers[i].Index = i + 1;
                        var location = Customers[i].Customer?.Address?.Location;
                        if (location != null)
                            locations.Add(location);
                    }
                    Locations = locations;

                    Routes = route;

                    FireStartCalculation();

                    break;
            }
        }

        protected void FireStartCalculation()
        {
            StartRouteCalculation?.Invoke(this, EventArgs.Empty);
        }

        protected void FireStopCalculation()
        {
            StopRouteCalculation?.Invoke(this, EventArgs.Empty);
        }
    }


}

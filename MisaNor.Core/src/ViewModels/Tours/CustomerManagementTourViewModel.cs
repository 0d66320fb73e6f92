/*
 * Shows a customer overview for tours: it loads customers, either a preset static list or all
 * customers from the customer service, wraps each with a running number and a state, and collects
 * the matching map locations tagged with that same state. LoadCustomersAndLocations sets Customers
 * first, then Locations, and only then fires the base calculation. The state comes from one
 * customer attribute. FilterCustomersByState toggles a set of hidden states and reloads everything
 * from the unfiltered source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Tours;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Tours
{
    public class CustomerManagementTourViewModel : BaseTourViewModel
    {
        private readonly ICustomerService _customerService;

        /// <summary>
        /// Attribute name id of the customer attribute that holds the state; only the first
        /// attribute with this id is read.
        /// </summary>
        private const int CustomerStateAttributeKey = 7;

        /// <summary>
        /// States currently hidden; FilterCustomersByState toggles entries, so each state appears
        /// at most once.
        /// </summary>
        public List<CustomerState> FilterCustomerStates { get; set; }

        /// <summary>
        /// Static, so a preset list is shared by every instance; when it is null, loads fall back
        /// to all customers from the service.
        /// </summary>
        public static List<Customer> FilteredCustomers { get; set; }

        private bool _showCollapsed;

        public bool ShowCollapsed
        {
            get => _showCollapsed;
            set
            {
                _showCollapsed = value;
                RaisePropertyChanged(() => ShowCollapsed);
            }
        }

        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public CustomerManagementTourViewModel(ITourService tourService, IPopupCreator popupCreator, ILocationService locationService, IOrderService orderService, IUserService userService, ICustomerService customerService, IMvxNavigationService navigationService) : base(tourService, popupCreator, locationService, orderService, userService, navigationService)
        {
            _customerService = customerService;
            Title = "Kundenübersicht";

            FilterCustomerStates = new List<CustomerState>();
        }

        /// <summary>
        /// Declared async void, so callers cannot await this load or catch its exceptions.
        /// </summary>
        public async void LoadData()
        {
            var customers = FilteredCustomers ?? await _customerService.GetAllCustomers(false, true);
            await LoadCustomersAndLocations(customers);
        }

        /// <summary>
        /// Customers is assigned before Locations, and the calculation is fired only after both are
        /// set.
        /// </summary>
        public async Task LoadCustomersAndLocations(List<Customer> customers)
        {
            await LoadCustomers(customers);
            await LoadLocations(customers);

            FireStartCalculation();
        }

        private async Task LoadLocations(List<Customer> customers)
        {
            var locations = await LocationService.GetAllLocations();
            var tmp = new List<Location>();

            foreach (var customer in customers)
            {
                if (customer.Address == null)
                {
                    Logger.Log($"Kunde mit der ID={customer.Id} hat keine Adresse. AddressId={customer.AddressId}");
                    continue;
                }

                var location = locations.FirstOrDefault(item => item.Id == customer.Address.LocationId);
                if (location == null)
                {
                    // Customers whose address points to an unknown location are skipped without a
                    // log entry, unlike customers with no address.
                    continue;
                }

                // The location instance from the service is tagged in place; two customers at one
                // location add that same instance twice, and it keeps the later customer's state.
                location.CustomerState = GetCustomerState(customer);
                tmp.Add(location);
            }

            Locations = tmp;
        }

        private async Task LoadCustomers(List<Customer> customers)
        {
            var tmp = new ObservableCollection<CustomerTourWrapper>();
            var index = 0;

            foreach (var customer in customers)
            {
                // Pre-increment numbers the wrappers from 1, in the order of the given list, so
                // the third customer gets 3.
                tmp.Add(new CustomerTourWrapper(++index, customer, GetCustomerState(customer)));
            }

            Customers = tmp;
        }

        private CustomerState GetCustomerState(Customer customer)
        {
            // Customers with no attributes, or without the state attribute, fall back to Unkown.
            var state = CustomerState.Unkown;

            if (customer.Attributes == null)
            {
                return state;
            }

            var attribute = customer.Attributes.FirstOrDefault(item => item.AttributeNameId == CustomerStateAttributeKey);
            if (attribute != null)
            {
                state = attribute.AttributeToState();
            }

            return state;
        }

        public async void FilterCustomersByState(CustomerState state)
        {
            // Toggle: calling twice with the same state first hides its customers, then shows them
            // again.
            if (FilterCustomerStates.Contains(state))
            {
                FilterCustomerStates.Remove(state);
            }
            else
            {
                FilterCustomerStates.Add(state);
            }

            // Always filters the full preset list (or all customers when none is set) rather than
            // the currently shown one, so showing a state again brings its customers back.
            // Customers whose state is in FilterCustomerStates are hidden.
            var source = FilteredCustomers ?? await _customerService.GetAllCustomers(false, true);
            var customers = source.Where(customer => !FilterCustomerStates.Contains(GetCustomerState(customer))).ToList();
            await LoadCustomersAndLocations(customers);
        }
    }
}

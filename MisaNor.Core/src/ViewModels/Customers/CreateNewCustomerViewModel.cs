/*
 * Creates a new customer, either on its own or as a partner of an existing customer when
 * Configuration carries that customer's id. Initialize builds a blank customer marked Inserted and
 * filled in with the current user's district and sales region; in the partner case it also copies
 * the origin customer's address, location and group. SaveCustomer validates the data, gives the
 * customer a temporary id and inserts it. A standalone customer is then added to the selected
 * tours, or reminder indications are stored. A partner customer is instead linked to the origin
 * customer in both directions. Prepare is optional, and a null configuration means a standalone
 * customer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Tours;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Customers
{
    public class CreateNewCustomerViewModel : BaseUpdateCreateCustomerViewModel,
        MvvmCross.ViewModels.IMvxViewModel<CreateNewCustomerViewModel.Configuration>
    {

        /// <summary>
        /// Null, or a blank CustomerId, selects the standalone flow; a set CustomerId selects the
        /// partner flow.
        /// </summary>
        private Configuration _config;

        private ObservableCollection<TourWrapper> _tours;
        private List<CustomerGroup> _customerGroups;
        private readonly ITourService _tourService;
        private readonly ICustomerService _customerService;
        private bool _showAddToTourControl;

        public ObservableCollection<TourWrapper> Tours
        {
            get => _tours;
            set
            {
                _tours = value;
                RaisePropertyChanged(() => Tours);
            }
        }

        public List<CustomerGroup> CustomerGroups
        {
            get => _customerGroups;
            set
            {
                _customerGroups = value;
                RaisePropertyChanged(() => CustomerGroups);
            }
        }

        public bool ShowAddToTourControl
        {
            get => _showAddToTourControl;
            set
            {
                _showAddToTourControl = value;
                RaisePropertyChanged(() => ShowAddToTourControl);
            }
        }

        public CreateNewCustomerViewModel(IPopupCreator popupCreator, IUserService userService, ICustomerService customerService, ITourService tourService, IUserIndicationService userIndicationService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, customerService, userIndicationService, navigationService)
        {
            _tourService = tourService;
            _customerService = customerService;

            Title = "Kunde erstellen";
        }

        public void Prepare(Configuration parameter)
        {
            _config = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            Init();

            // Shown only in the standalone flow; the same flag picks the partner branch below, and
            // SaveCustomer checks the inverse condition again.
            ShowAddToTourControl = _config == null || string.IsNullOrWhiteSpace(_config.CustomerId);

            CustomerGroups = await _customerService.GetAllCustomerGroups();

            // Region.Name is read directly, so the current user must have a Region set.
            var customer = new Customer
            {
                Address = new Address
                {
                    Location = new Location()
                },
                Attributes = new List<CustomerAttribute>(),
                SyncStatus = SynchronizationStatus.Inserted,
                CreationDate = DateTime.UtcNow,
                DistrictId = UserService.CurrentUser.DistrictId,
                District = UserService.CurrentUser.District,
                SalesRegion = UserService.CurrentUser.Region,
                SalesRegionId = UserService.CurrentUser.RegionId,
                SalesRegionName = UserService.CurrentUser.Region.Name
            };

            if (!ShowAddToTourControl)
            {
                Title = "Warenempfänger erstellen";

                var originCustomer = await CustomerService.GetCustomerAssortmentByCustomerId(_config.CustomerId);
                // Both the address and its location are copied, and their ids are cleared below,
                // so the new customer's address does not carry the ids of the origin customer's
                // records.
                customer.Address = originCustomer.MainCustomer.Address.Copy<Address>();
                customer.Address.Location = originCustomer.MainCustomer.Address.Location.Copy<Location>();


                customer.Address.Id = null;
                customer.Address.Location.Id = null;

                customer.GroupId = originCustomer.MainCustomer.GroupId;
                customer.Group = originCustomer.MainCustomer.Group;
            }

            // The new customer is wrapped with null as the second argument.
            Customer = new CustomerPartnerroleAssortment(customer, null);

            // Loaded so the user can tick tours; SaveIndications reads each wrapper's IsSelected.
            Tours = await _tourService.GetAllTourWrapper(null);
        }

        /// <summary>
        /// An index outside the list gives null from ElementAtOrDefault, and a group with an empty
        /// id is also ignored; in both cases the current group stays. For example, index -1 or an
        /// index equal to the count changes nothing.
        /// </summary>
        public void SetCustomerGroup(int index)
        {
            var customerGroup = CustomerGroups.ElementAtOrDefault(index);
            if (customerGroup != null && !string.IsNullOrEmpty(customerGroup.Id))
            {
                Customer.MainCustomer.Group = customerGroup;
                Customer.MainCustomer.GroupId = customerGroup.Id;
            }
        }

        protected override void DoGoBackCommand()
        {
            // DataHasChanged is forced to true before the base back handling, even when nothing
            // was edited.
            DataHasChanged = true;

            base.DoGoBackCommand();
        }

        public async Task<bool> SaveCustomer()
        {
            var success = true;
            try
            {
                IsSaving = true;

                // Customers created as partners are hidden in the management view; this flag also
                // decides below whether tours or indications are saved.
                var addAsPartnerRole = _config != null && !string.IsNullOrWhiteSpace(_config.CustomerId);
                Customer.MainCustomer.HideInManagementView = addAsPartnerRole;

                // When validation fails, nothing is inserted and success becomes false, but the
                // cache clear is still sent and IsSaving is reset.
                success = ValidateMandatoryValues(true);

                if (success)
                {
                    // The same temporary id serves as both TmpId and Id and is passed on to
                    // SaveIndications.
                    var tmpId = await CustomerService.CreateTmpCustomerId();
                    Customer.MainCustomer.TmpId = tmpId;
                    Customer.MainCustomer.Id = tmpId;

                    await CustomerService.InsertCustomer(Customer.MainCustomer);

                    // Because HideInManagementView equals addAsPartnerRole, tour assignments and
                    // indications are saved only for standalone customers.
                    if (!Customer.MainCustomer.HideInManagementView)
                    {
                        await SaveIndications(tmpId);
                    }

                    if (addAsPartnerRole)
                    {
                        // First the origin customer gets the new customer in the configured role.
                        // The loop then gives the new customer the origin customer in every other
                        // role, skipping the configured one and Unknown. For example, with
                        // PartnerRole set to one role, the origin gets one link and the new
                        // customer gets one link for each remaining non-Unknown value.
                        await _customerService.AddCustomerAssortment(_config.CustomerId, Customer.MainCustomer.Id,
                            _config.PartnerRole);

                        var enumValues = Enum.GetValues(typeof(CustomerPartnerrole));
                        foreach (var enumValue in enumValues)
                        {
                            var value = (CustomerPartnerrole) enumValue;

                            if (value == _config.PartnerRole || value == CustomerPartnerrole.Unknown)
                                continue;

                            await _customerService.AddCustomerAssortment(Customer.MainCustomer.Id, _config.CustomerId,
                                value);
                        }
                    }
                }

                // Runs after both validation outcomes, but not when an exception is thrown.
                SendClearCache();
                IsSaving = false;
            }
            catch (Exception e)
            {
                // Clears IsLoading and IsSaving, and then rethrows, so the caller sees the
                // exception instead of a false result.
                IsLoading = false;
                IsSaving = false;
                success = false;
                throw e;
            }

            return success;
        }

        private async Task SaveIndications(string tmpId)
        {
            // Only tours the user ticked are used.
            var tours = Tours.Where(item => item.IsSelected)
                .Select(item => item.Tour)
                .ToList();

            // With no tour selected, a MissingTourAllocation indication refers to the new customer
            // by its temporary id; otherwise the customer is added to each selected tour.
            if (tours == null || !tours.Any())
            {
                var userIndication = new Indication
                {
                    Flavor = IndicationFlavor.MissingTourAllocation,
                    Completed = false,
                    DueTimestamp = DateTime.UtcNow,
                    ObjectReference = tmpId,
                    ObjectTitle = Customer.MainCustomer.Name,
                    CreatorId = UserService.CurrentUser.DistrictId,
                    Creator = UserService.CurrentUser,
                    SyncStatus = SynchronizationStatus.Ok
                };

                await UserIndicationService.SaveIndication(userIndication);
            }
            else
            {
                foreach (var tour in tours)
                {
                    await _tourService.AddCustomerToTour(tour, Customer.MainCustomer);
                }
            }

            // This check is independent of the tour choice, so a MissingCustomerState indication
            // may be saved as well as, or instead of, the tour indication.
            if (!AttributeInList(Customer.MainCustomer.Attributes, 7))
            {
                var userStateAttributeIndication = new Indication
                {
                    Flavor = IndicationFlavor.MissingCustomerState,
                    Completed = false,
                    DueTimestamp = DateTime.UtcNow,
                    ObjectReference = tmpId,
                    ObjectTitle = Customer.MainCustomer.Name,
                    CreatorId = UserService.CurrentUser.DistrictId,
                    Creator = UserService.CurrentUser,
                    SyncStatus = SynchronizationStatus.Ok
                };

                await UserIndicationService.SaveIndication(userStateAttributeIndication);
            }
        }

        /// <summary>
        /// Passed in through Prepare; CustomerId is the existing customer, and PartnerRole is the
        /// role the new customer takes for it.
        /// </summary>
        public class Configuration
        {
            public string CustomerId { get; set; }
            public CustomerPartnerrole PartnerRole { get; set; }
        }
    }
}

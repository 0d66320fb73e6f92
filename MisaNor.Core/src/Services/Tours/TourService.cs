/*
 * Manages delivery tours stored in the SQLite main connection: tours per district, the allocations
 * that tie customers to a tour in a given order, the per-day CurrentTour record, and the routes
 * and location connections between stops. GetCurrentTour and SetCurrentTour fill the shared
 * _currentTour field, and AddCustomerToTour and RemoveCustomerFromTour compare against it. Most
 * reads drop allocations that the synchronization service reports as deleted. Deletes go through
 * MarkForDelete: rows it accepts are removed locally, and the rest are written again so their
 * delete status is kept. A messenger subscription made in the constructor removes a deleted
 * customer's allocations whose status is still Inserted.
 */
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Tours;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Extensions;
using Prinonor.Common.Sqlite.Services;
using MvvmCross.Plugin.Messenger;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.Services.Tours
{
    public class TourService : Prinonor.Common.Sqlite.Services.DatabaseAware, ITourService
    {
        /// <summary>
        /// Tour chosen for today; reset by GetCurrentTour and replaced by SetCurrentTour, and stays
        /// null when no matching record exists.
        /// </summary>
        private Tour _currentTour;
        /// <summary>
        /// Filled by SetLocalData from the current tour's valid allocations, numbered 1, 2, 3… in
        /// allocation order.
        /// </summary>
        private List<CustomerTourWrapper> _customers;
        /// <summary>
        /// Addresses' locations of the current tour's customers, collected by SetLocalData
        /// alongside _customers.
        /// </summary>
        private List<Location> _locations;

        /// <summary>
        /// Set by AddCustomerToTour and RemoveCustomerFromTour to whether the tour they changed is
        /// the one held in _currentTour.
        /// </summary>
        private bool _currentTourCustomerChanged;
        private readonly ICustomerService _customerService;
        private readonly ISynchronizationService _synchronizationService;
        private readonly IUserService _userService;
        private readonly IUserIndicationService _userIndicationService;
        /// <summary>
        /// Kept in a field because MvvmCross messenger subscriptions are weak by default and end
        /// once the token is collected.
        /// </summary>
        private MvxSubscriptionToken _token;

        #region Constructor
        public TourService(IDatabaseConnectionService connectionService, ICustomerService customerService, 
            ISynchronizationService synchronizationService, IUserService userService, IMvxMessenger messenger, IUserIndicationService userIndicationService)
            : base(connectionService)
        {
            _customerService = customerService;
            _synchronizationService = synchronizationService;
            _userService = userService;
            _userIndicationService = userIndicationService;
            // Every ItemDeleted<Customer> message is routed to OnCustomerDeleted for as long as
            // this service holds the token.
            _token = messenger.Subscribe<ItemDeleted<Customer>>(OnCustomerDeleted);
        }
        #endregion

        /// <summary>
        /// Looks up today's CurrentTour record and then loads the Tour row it points to, so the
        /// result is null when there is no record for today or its TourId matches no tour.
        /// </summary>
        public async Task<Tour> GetCurrentTour(User user = null)
        {
            _currentTour = null;
            // Limits the lookup to the user's own district only when sales manager mode is on and
            // the current and minor users share a district.
            var onlyMyTours = _userService.IsSalesManagerModeActive && _userService.CurrentUser.DistrictId == _userService.CurrentMinorUser.DistrictId;

            // Tour Id wird neu bestimmt, weil eventuell zwischendurch ein Sync-Vorgang abgelaufen ist, der eine
            // Neuauswertung der TourId ausgelöst hat.
            var tour = await GetTodaysTour(user, onlyMyTours);
            if (tour != null)
            {
                var table = MainConnection.Table<Tour>();
                // The CurrentTour record only holds an id; the full Tour row comes from the Tour
                // table.
                _currentTour = await table.Where(item => item.Id.Equals(tour.TourId)).FirstOrDefaultAsync();
            }

            return _currentTour;
        }

        /// <summary>
        /// Makes the tour with this id today's tour: returns false when no Tour row has the id,
        /// otherwise refreshes the local caches and points today's CurrentTour record at it.
        /// </summary>
        public async Task<bool> SetCurrentTour(int? id, User user = null)
        {
            var table = MainConnection.Table<Tour>();
            _currentTour = await table.Where(item => item.Id == id).FirstOrDefaultAsync();

            if (_currentTour == null)
                return false;

            // Es werden für die Zieldatenbank (MainConnection) Datensätze aus Optima und Address hinzugefügt
            await SetLocalData();

            // Die aktuelle Tour setzen
            var onlyMyTours = _userService.IsSalesManagerModeActive && _userService.CurrentUser.DistrictId == _userService.CurrentMinorUser.DistrictId;
            // Reuses today's readable record when there is one; otherwise a new record is created
            // for today in the chosen tour's district.
            var exsistingTour = await GetTodaysTour(user, onlyMyTours) ?? new CurrentTour()
                {
                    Date = DateTime.Today,
                    DistrictId = _currentTour.DistrictId,
                };

            // Only TourId is overwritten on an existing record, so its date and district stay as
            // they were.
            exsistingTour.TourId = _currentTour.Id;

            // Update ohne Sync-Daten
            await MainConnection.UpdateItem(exsistingTour);

            return true;
        }

        /// <summary>
        /// A tour counts as empty when every allocation is sync-deleted or points to a customer
        /// that is missing or flagged deleted.
        /// </summary>
        public async Task<bool> TourIsEmpty(Tour tour)
        {
            var valid = await GetValidAllocations(tour);
            return valid.Count == 0;
        }

        /// <summary>
        /// Returns the allocations whose customer still exists and is not flagged deleted. As a
        /// side effect tour.Allocations is replaced by the list without sync-deleted entries.
        /// Example: three allocations, one sync-deleted and one whose customer is gone, leave
        /// tour.Allocations with two and a result of one.
        /// </summary>
        public async Task<List<TourAllocation>> GetValidAllocations(Tour tour)
        {
            var result = new List<TourAllocation>();
            if (tour == null)
            {
                return result;
            }

            // FK-Load ist extrem langsam, also manuell die aktuell existierenden Allocations holen
            if (tour.Allocations == null)
            {
                // Only loaded when the caller has not supplied the list, so a preloaded list is
                // trusted as it is.
                tour.Allocations = await MainConnection.GetTable<TourAllocation>(item => item.TourId == tour.Id);
            }
            tour.Allocations = tour.Allocations.Where(allocation => !_synchronizationService.CheckIfDeleted(allocation)).ToList();
            if (!tour.Allocations.Any())
            {
                return result;
            }

            var count = tour.Allocations.Count;
            for (int i = 0; i < count; i++)
            {
                var allocation = tour.Allocations[i];
                var customerId = allocation.CustomerId;

                // One query per allocation; an allocation whose customer is absent or has any
                // delete flag other than None is left out.
                var customer = await MainConnection.GetItem<Customer>(item => item.Id == customerId);
                if (customer == null || customer.IsDeleted != CustomerDeleteFlag.None)
                {
                    continue;
                }

                result.Add(allocation);
            }

            return result;
        }

        /// <summary>
        /// Deletes allocations of the tour whose customer is missing or flagged deleted and returns
        /// how many went. Sync-deleted allocations are dropped from tour.Allocations by
        /// GetValidAllocations first, so they are not deleted here.
        /// </summary>
        public async Task<int> CleanUpInvalidAllocations(Tour tour)
        {
            // Returns 0 without touching the database when the tour is null or has no allocation
            // that is still active.
            if (tour == null || !tour.Allocations.Any(allocation => !_synchronizationService.CheckIfDeleted(allocation)))
            {
                return 0;
            }

            var valid = await GetValidAllocations(tour);
            // The valid list holds the same objects as tour.Allocations, so Contains matches them
            // and the remainder is exactly the rejected ones.
            var invalid = tour.Allocations.Where(item => !valid.Contains(item)).ToList();
            foreach (var tourAllocation in invalid)
            {
                Logger.Log("Lösche die Allocation: Id=" + tourAllocation.Id + "; TourId=" + tourAllocation.TourId + "; CustomerId=" + tourAllocation.CustomerId);
            }

            await MainConnection.DeleteItems(invalid);

            return invalid.Count;
        }

        /// <summary>
        /// Lists tours that are not pending deletion, optionally only the current user's district,
        /// then keeps those the given user may read, sorts them by identifier and attaches each
        /// tour's district and all its allocations, sync-deleted ones included.
        /// </summary>
        public async Task<List<Tour>> GetAllTours(User user = null, bool onlyMyTours = false)
        {
            // The district filter uses the signed-in user's district, not the user passed in.
            var id = _userService.CurrentUser.DistrictId;

            // Filter out deleted
            Expression<Func<Tour, bool>> expr = item => item.SyncStatus != SynchronizationStatus.DeleteAfterOk && item.SyncStatus != SynchronizationStatus.DeleteAfterUpdate;

            if (onlyMyTours)
            {
                Expression<Func<Tour, bool>> userExpr = item => item.DistrictId == id;
                expr = expr.CombineAnd(userExpr);
            }

           var tours = await MainConnection.GetTable(expr);
           // Read permission is checked in memory after the query, one tour at a time.
           tours = tours.Where(t => _userService.UserCanReadUserData(t.DistrictId, user, onlyMyTours)).ToList();
           tours = tours.OrderBy(tour => tour.TourIdentifier).ToList();

           var districts = await MainConnection.GetTable<District>();
           foreach (var tour in tours)
           {
               tour.District = districts.FirstOrDefault(item => item.Id == tour.DistrictId);

               // One query per tour; these allocations are not filtered by sync state.
               tour.Allocations = await this.MainConnection.GetTable<TourAllocation>(item => item.TourId == tour.Id);
            }

            return tours;
        }

        /// <summary>
        /// Wraps every readable tour together with whether the user may edit it; read is checked
        /// without the own-district limit, write with it.
        /// </summary>
        public async Task<ObservableCollection<TourWrapper>> GetAllTourWrapper(User user = null)
        {
            var tours = await GetAllTours(user);
            var result = new ObservableCollection<TourWrapper>();

            foreach (var tour in tours)
            {
                result.Add(new TourWrapper(tour, _userService.UserCanWriteUserData(tour.DistrictId, user, true)));
            }
            return result;
        }

        /// <summary>
        /// Builds numbered customer wrappers in allocation order, skipping allocations whose
        /// customer is not in the customer service's list. The number is the allocation's position,
        /// so skipped customers leave gaps: with three allocations and the middle customer missing,
        /// the wrappers are numbered 1 and 3.
        /// </summary>
        public async Task<List<CustomerTourWrapper>> GetTourCustomers(Tour tour, User user = null)
        {
            var result = new List<CustomerTourWrapper>();
            if (tour == null) return result;

            var watch = new Stopwatch();
            watch.Start();

            if (tour.Allocations == null)
            {
                // Allocations are loaded through the relationship only when the tour does not
                // carry them yet.
                await MainConnection.GetChildAsync(tour, item => item.Allocations);
            }
            tour.Allocations = tour.Allocations.Where(allocation => !_synchronizationService.CheckIfDeleted(allocation)).ToList();

            // Sorted ascending by Order, so the wrapper numbers follow the stored tour order.
            tour.Allocations.Sort((a, b) => a.Order - b.Order);
            var count = tour.Allocations?.Count ?? 0;

            var customers = await _customerService.GetAllCustomers(false, false);

            for (int i = 0; i < count; i++)
            {
                var tourAllocation = tour.Allocations[i];
                var customer = customers.FirstOrDefault(c => c.Id == tourAllocation.CustomerId);
                if (customer == null)
                {
                    continue; // soforthilfe
                }

                if (customer.AddressId != null)
                {
                    // Addresses are loaded only for customers that reference one.
                    await customer.LoadAddress(MainConnection);
                }
                // Editing is allowed only when the tour belongs to the signed-in user's district.
                result.Add(new CustomerTourWrapper(i + 1, customer) { IsEditable = tour.DistrictId == _userService.CurrentUser.DistrictId});
            }

            watch.Stop();
            watch.Log(caller: nameof(GetTourCustomers));

            return result;
        }

        /// <summary>
        /// Builds the flat list shown when assigning customers to a tour: a header followed by this
        /// tour's customers, then customers on no tour, then customers on other tours. Returns null
        /// for a null tour and an empty collection when no customers remain after filtering.
        /// </summary>
        public async Task<ObservableCollection<CustomerTourTemplate>> GetCustomerTourTemplates(Tour tour, object vm)
        {
            if (tour == null)
            {
                return null;
            }

            var totalWatch = Stopwatch.StartNew();

            // Always reloaded from the database, so changes held in memory on the passed tour are
            // discarded.
            tour.Allocations = await this.MainConnection.GetTable<TourAllocation>(item => item.TourId == tour.Id);
            tour.Allocations = tour.Allocations?.Where(allocation => !_synchronizationService.CheckIfDeleted(allocation)).ToList();

            // get all customers
            // not deleted, only to town templates and directly load adresses
            var customers = await _customerService.GetCustomersForManagementView();
            var allTourAllocations = await this.MainConnection.GetTable<TourAllocation>();
            var tours = await this.MainConnection.GetTable<Tour>();

            foreach (var customer in customers)
            {
                // Attaches every allocation of the customer, across all tours and including
                // sync-deleted ones, to decide the group later.
                customer.TourAllocation = allTourAllocations.Where(item => item.CustomerId == customer.Id).ToList();

                if (customer.TourAllocation != null)
                {
                    foreach (var tourAllocation in customer.TourAllocation)
                    {
                        tourAllocation.Tour = tours.FirstOrDefault(item => item.Id == tourAllocation.TourId);
                    }
                }
            }

            // Customers whose Id starts with either excluded prefix are dropped; an allocation to
            // one of them is then logged as missing below.
            var allcustomers = FilterCustomerById(customers);

            tour.Allocations?.Sort((a, b) => a.Order - b.Order);

            var result = new ObservableCollection<CustomerTourTemplate>();

            if (allcustomers == null || allcustomers.Count == 0)
            {
                Logger.Log("allcustomers leer");
                return new ObservableCollection<CustomerTourTemplate>();
            }

            var assignedHeader = new CustomerTourHeader(GlobalConstants.CustomerTourHeaderAssigned, true);
            var noneTourHeader = new CustomerTourHeader(GlobalConstants.CustomerTourHeaderNoTourAssigned, false);
            var otherTourHeader = new CustomerTourHeader(GlobalConstants.CustomerTourHeaderOtherTourAssigned, false);

            var tourCustomers = new List<CustomerTourTemplate>();
            var otherTourCustomers = new List<CustomerTourTemplate>();
            var noneTourCustomers = new List<CustomerTourTemplate>();

            // Erstmal die Allocations, danach der Rest
            if (tour.Allocations != null)
            {
                foreach (var tourAllocation in tour.Allocations)
                {
                    var customer = allcustomers.FirstOrDefault(item => item.Id == tourAllocation.CustomerId);
                    if (customer == null)
                    {
                        Logger.Log($"tour[{tour.Id}; {tour.TourIdentifier}] hat Kundenallocation mit [{tourAllocation.CustomerId}], der Kunde ist lokal aber nicht vorhanden!");
                        continue;
                    }

                    // Removing the customer keeps it out of the other two groups; a second
                    // allocation for the same customer then finds nothing and is logged as
                    // missing.
                    allcustomers.Remove(customer);

                    if (customer.Address == null)
                    {
                        await customer.LoadAddress(MainConnection);
                    }

                    var customerTourWrapper = new CustomerTourWrapper(customer) { IsChecked = true, Header = assignedHeader, Order = tourAllocation.Order, IsEditable= tour.DistrictId == _userService.CurrentUser.DistrictId };
                    tourCustomers.Add(customerTourWrapper);
                }
            }

            // Der Rest
            foreach (var customer in allcustomers)
            {
                if (customer.Address == null)
                {
                    await customer.LoadAddress(MainConnection);
                }
                
                // TourAllocation comes from all allocations, including sync-deleted ones. Only
                // allocations not marked deleted put a customer into the "other tour" group.
                if (customer.TourAllocation == null || !customer.TourAllocation.Any(allocation => !_synchronizationService.CheckIfDeleted(allocation)))
                {
                    noneTourCustomers.Add(new CustomerTourWrapper(customer) { Header = noneTourHeader, IsEditable = tour.DistrictId == _userService.CurrentUser.DistrictId });
                }
                else
                {
                    otherTourCustomers.Add(new CustomerTourWrapper(customer) { HasOtherTour = true, ViewModel = vm, Header = otherTourHeader, IsEditable = tour.DistrictId == _userService.CurrentUser.DistrictId });
                }
            }

            // "Sortieren" wobei die erste Icon und Label gesetzt wird
            var i = 0;

            if (tourCustomers.Count > 0)
            {
                result.Add(assignedHeader);
                // Assigned customers are ordered by their allocation's Order, independent of the
                // earlier sort of tour.Allocations.
                tourCustomers = tourCustomers.OrderBy(item => item.Order).ToList();

                var count = tourCustomers.Count;
                foreach (CustomerTourWrapper customerTourWrapper in tourCustomers)
                {
                    // Index keeps counting across all three groups and Count is set only for
                    // assigned entries. Example: two assigned, three on no tour and one on another
                    // tour give indexes 1–2, 3–5 and 6, plus three headers, nine entries in all.
                    customerTourWrapper.Index = ++i;
                    customerTourWrapper.Count = count;
                    result.Add(customerTourWrapper);
                }
            }

            if (noneTourCustomers.Count > 0)
            {
                result.Add(noneTourHeader);
                foreach (CustomerTourWrapper customerTourWrapper in noneTourCustomers)
                {
                    customerTourWrapper.Index = ++i;
                    result.Add(customerTourWrapper);
                }
            }

            if (otherTourCustomers.Count > 0)
            {
                result.Add(otherTourHeader);
                foreach (CustomerTourWrapper customerTourWrapper in otherTourCustomers)
                {
                    customerTourWrapper.Index = ++i;
                    result.Add(customerTourWrapper);
                }
            }

            totalWatch.Stop();
            totalWatch.Log(caller: nameof(GetCustomerTourTemplates));

            return result;
        } 

        /// <summary>
        /// Returns the locations of the tour's stops in allocation order, skipping allocations
        /// without a customer row or whose customer has no address.
        /// </summary>
        public async Task<List<Location>> GetTourLocations(Tour tour)
        {
            var result = new List<Location>();

            if (tour == null) return result;

            // Uses only valid allocations, so stops of deleted customers never appear on the map.
            tour.Allocations = await GetValidAllocations(tour);

            if (tour.Allocations == null) return result;

            tour.Allocations.Sort((a, b) => a.Order - b.Order);
            var count = tour.Allocations?.Count ?? 0;

            for (int i = 0; i < count; i++)
            {
                var tourAllocation = tour.Allocations[i];

                // A separate query per stop; only the first matching customer is used.
                var customers = await MainConnection.Table<Customer>().Where(item => item.Id == tourAllocation.CustomerId).ToListAsync();
                if (!customers.Any())
                {
                    continue; // soforthilfe
                }

                // FK-Simple-Load läuft viel schneller aber dafür muss die Location aktiv geladen werden.
                await MainConnection.GetChildAsync(customers[0], customer => customer.Address);
                var address = customers[0].Address;
                if (address == null)
                {
                    continue;
                }
                // The location is loaded separately from the address because the address load does
                // not bring it along.
                await MainConnection.GetChildAsync(address, ad => ad.Location);

                result.Add(customers[0].Address.Location);
            }

            return result;
        }

        /// <summary>
        /// Gibt Tour zu id zurück.
        /// Möglicherweise null, wenn es die Tour nicht gibt, oder schon auf removed (deleted) gesetzt ist.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Tour> GetTourById(int? id)
        {
            // Besides the tour itself, the district and the valid allocations are loaded, so
            // callers get a ready tour.
            var tour = await MainConnection.GetItem<Tour>(item => item.Id == id);

            if (tour == null || _synchronizationService.CheckIfDeleted(tour))
                return null;

            tour.District = await MainConnection.GetItem<District>(item => item.Id == tour.DistrictId);
            tour.Allocations = await GetValidAllocations(tour);

            return tour;
        }

        /// <summary>
        /// Gibt Tour zu Identifier zurück.
        /// Möglicherweise null, wenn es die Tour nicht gibt, oder schon auf removed (deleted) gesetzt ist.
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public async Task<Tour> GetTourByIdentifier(string identifier)
        {
            var id = _userService.CurrentUser.DistrictId;
            // Identifiers are looked up only within the signed-in user's district, so the same
            // identifier can exist in other districts.
            var tour = await MainConnection.GetItem<Tour>(item => item.DistrictId == id && item.TourIdentifier == identifier);

            if (tour == null || _synchronizationService.CheckIfDeleted(tour))
                return null;

            tour.District = await MainConnection.GetItem<District>(item => item.Id == tour.DistrictId);
            tour.Allocations = await GetValidAllocations(tour);

            return tour;
        }

        /// <summary>
        /// Returns null when the user has no district or the identifier already exists in the
        /// signed-in user's district; otherwise stores a new tour marked Inserted and returns it
        /// read back by id.
        /// </summary>
        public async Task<Tour> CreateNewTour(string identifier, string description, User user)
        {
            if (user?.DistrictId == null || await GetTourByIdentifier(identifier) != null)
                return null;

            var newTour = new Tour(identifier, description)
            {
                TourIdentifier = identifier,
                SyncStatus = SynchronizationStatus.Inserted,
                District = user.District,
                DistrictId = user.DistrictId
            };

            await MainConnection.UpdateItem(newTour);

            // Read back through GetTourById so the returned tour carries its district and
            // allocations.
            return await GetTourById(newTour.Id);
        }

        public async Task<bool> DeleteTour(Tour tour)
        {
            // Bei der Tour kann der sync-status nur Inserted, Updated oder Transffered sein (laut den Rules)
            // Eines trifft immer zu und dann ist delete auch true

            var delete = _synchronizationService.MarkForDelete(tour);
            if (delete)
            {
                // Erst die Routes löschen
                List<Route> routes = await GetRoutesByTour(tour, RouteOption.Unknown);
                foreach (Route route in routes)
                {
                    await MainConnection.DeleteItem(route);
                }

                var succes = await MainConnection.DeleteItem(tour);
                // Allocations are removed only when the tour row itself was deleted.
                if (succes)
                {
                    // Auch die Allocations löschen
                    var allocations = await this.MainConnection.GetTable<TourAllocation>(item => item.TourId == tour.Id);
                    await MainConnection.DeleteItems(allocations);
                }
            }

            // A tour deleted above is not written again; any other is written with the status
            // MarkForDelete set. The method returns true when at least one row was updated.
            return delete || await MainConnection.UpdateItem(tour) >= 1;
        }

        /// <summary>
        /// Marks the tour and each of its allocations for update, then writes the allocations
        /// before the tour. A null tour is only logged.
        /// </summary>
        public async Task UpdateTour(Tour tour)
        {
            if (tour == null)
            {
                Logger.Log("tour == null");
                return;
            }

            _synchronizationService.MarkForUpdate(tour);
            var count = tour.Allocations?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                var allocation = tour.Allocations[i];
                _synchronizationService.MarkForUpdate(allocation);
            }

            await MainConnection.UpdateItems(tour.Allocations);
            await MainConnection.UpdateItem(tour);
        }

        /// <summary>
        /// Ensures the customer has an active allocation to the tour and returns true only when a
        /// new one was created. The customer row and its missing-allocation indication are updated
        /// in every case.
        /// </summary>
        public async Task<bool> AddCustomerToTour(Tour tour, Customer customer)
        {
            var watch = new Stopwatch();
            watch.Start();

            var allAllocations = await MainConnection.GetTable<TourAllocation>(item => item.CustomerId == customer.Id && item.TourId == tour.Id);
            var addNewAllocation = true;
            var orderValue = 0;

            foreach (var tourAllocation in allAllocations)
            {
                // Stays true only while every existing allocation for this pair is sync-deleted;
                // one active allocation means nothing new is created.
                addNewAllocation = addNewAllocation && _synchronizationService.CheckIfDeleted(tourAllocation);
                // The new allocation takes the Order of the last existing one for this pair, or 0
                // when there is none.
                orderValue = tourAllocation.Order;
            }

            // Hat sie bereits eine Allocation? Dann braucht man keine zu erstellen
            if (addNewAllocation)
            {
                // neue anlegen
                var newAllocation = new TourAllocation()
                {
                    TourId = tour.Id,
                    CustomerId = customer.Id,
                    Order = orderValue,
                    UserId = _userService.CurrentUser.DistrictId,
                    SyncStatus = SynchronizationStatus.Inserted
                };
                await MainConnection.UpdateItem(newAllocation);

                if (customer.TourAllocation == null) customer.TourAllocation = new List<TourAllocation>();

                customer.TourAllocation.Add(newAllocation);
                Logger.Log("Created new allocation with id " + newAllocation.Id);
            }

            // Update local current tour
            _currentTourCustomerChanged = _currentTour != null && _currentTour.Id.Equals(tour.Id);

            await MainConnection.UpdateItem(customer);
            await _userIndicationService.UpdateIndication(IndicationFlavor.MissingTourAllocation, customer.Id, true, customer.Name);

            watch.Stop();
            watch.Log(caller: nameof(AddCustomerToTour));

            return addNewAllocation;
        }

        /// <summary>
        /// Marks every allocation of the customer to the tour for deletion and returns whether any
        /// was still active or was removed outright. Allocations that MarkForDelete accepts are
        /// deleted locally; the others are written again with their delete status.
        /// </summary>
        public async Task<bool> RemoveCustomerFromTour(Tour tour, Customer customer)
        {
            var watch = new Stopwatch();
            watch.Start();

            var allAllocations = await MainConnection.GetTable<TourAllocation>(item => item.CustomerId == customer.Id && item.TourId == tour.Id);
            var changes = false;

            foreach (var allocation in allAllocations)
            {
                changes = changes || !_synchronizationService.CheckIfDeleted(allocation);

                // Prüfen, ob ein Sync anstehend ist
                // Danach ist sie direkt auf Deleted gesetzt, also reicht Bool
                var delete = _synchronizationService.MarkForDelete(allocation);
                if (delete)
                {
                    changes = true;

                    await MainConnection.DeleteItem(allocation);
                    Logger.Log("Allocation " + allocation.Id + " deleted!");
                    continue;
                }

                // Sonst erneut updaten (Delete greift auch beim Hochladen)
                await MainConnection.UpdateItem(allocation);
            }

            _currentTourCustomerChanged = _currentTour != null && _currentTour.Id.Equals(tour.Id);

            // The customer gets the queried list, including allocations just deleted from the
            // table.
            customer.TourAllocation = allAllocations;
            await MainConnection.UpdateItem(customer);

            // The indication is cleared only when the query found no allocation to this tour at
            // all.
            if (!allAllocations.Any())
            {
                await _userIndicationService.UpdateIndication(IndicationFlavor.MissingTourAllocation, customer.Id, false, customer.Name);
            }

            watch.Stop();
            watch.Log(caller: nameof(RemoveCustomerFromTour));

            return changes;
        }

        /// <summary>
        /// Sets the tour id on every route and writes each route's connections before the routes
        /// themselves.
        /// </summary>
        public async Task SaveRoutes(int? tourId, List<Route> routes)
        {
            foreach (Route route in routes)
            {
                route.TourId = tourId;
                if (route.Connections != null)
                {
                    await MainConnection.UpdateItems(route.Connections);
                }
            }

            await MainConnection.UpdateItems(routes);
        }
        /// <summary>
        /// Same as SaveRoutes, but links the routes to a travel report instead of a tour.
        /// </summary>
        public async Task SaveRoutesForTravelReport(int? travelReport, List<Route> routes)
        {
            foreach (Route route in routes)
            {
                route.TravelReportId = travelReport;
                if (route.Connections != null)
                {
                    await MainConnection.UpdateItems(route.Connections);
                }
            }

            await MainConnection.UpdateItems(routes);
        }

        /// <summary>
        /// Loads the travel report's routes with children, optionally filtered to one option, and
        /// attaches the connections matching each route's option and its start and end in that
        /// direction.
        /// </summary>
        public async Task<List<Route>> GetRoutesByTravelReport(TravelReport travelReport, RouteOption option)
        {
            if (travelReport == null) return new List<Route>();

            var watch = Stopwatch.StartNew();
            List<Route> routes = await this.MainConnection.GetAllWithChildrenAsync<Route>(route => route.TravelReportId == travelReport.Id);

            if (option != RouteOption.Unknown)
            {
                routes = routes.Where(route => route.RouteOption == option).ToList();
            }

            foreach (Route route in routes)
            {
                // Connections are matched one way only: a connection stored from end to start is
                // not found.
                route.Connections = await this.MainConnection.GetTable<LocationConnection>(item => item.RouteOption == route.RouteOption && item.FirstLocationId == route.StartLocationId && item.SecondLocationId == route.EndLocationId);
            }

            watch.Stop();
            watch.Log($"GetRoutesByTour [id={travelReport.Id}]");
            return routes;
        }


        /// <summary>
        /// Loads the tour's routes, optionally filtered by option, and attaches start and end
        /// locations and the matching connections with one query each per route.
        /// </summary>
        public async Task<List<Route>> GetRoutesByTour(Tour tour, RouteOption option)
        {
            if (tour == null) return new List<Route>();

            var watch = Stopwatch.StartNew();

            List<Route> routes = await this.MainConnection.GetTable<Route>(route => route.TourId == tour.Id);

            if (option != RouteOption.Unknown)
            {
                routes = routes.Where(route => route.RouteOption == option).ToList();
            }

            foreach (Route route in routes)
            {
                route.StartLocation = await MainConnection.GetItem<Location>(item => item.Id == route.StartLocationId);
                route.EndLocation = await MainConnection.GetItem<Location>(item => item.Id == route.EndLocationId);
                
                route.Connections = await this.MainConnection.GetTable<LocationConnection>(item => item.RouteOption == route.RouteOption && item.FirstLocationId == route.StartLocationId && item.SecondLocationId == route.EndLocationId);
            }

            watch.Stop();
            watch.Log($"GetRoutesByTour [id={tour.Id}]");
            return routes;
        }

        /// <summary>
        /// Deletes every route that starts or ends at the location, then every connection touching
        /// it at either end. A location without an id is only logged.
        /// </summary>
        public async Task RemoveAllRoutesByLocation(Location location)
        {
            if (location == null || !location.Id.HasValue)
            {
                Logger.Log("Location kann nicht entfernt werden. Entweder ist die Location oder ihre Id == null");
                return;
            }

            // Erst die Route selbst löschen
            var routes = await this.MainConnection.GetTable<Route>(item => item.StartLocationId == location.Id || item.EndLocationId == location.Id);
            await MainConnection.DeleteItems(routes);

            // dann die Verbindungen
            var connections = await this.MainConnection.GetTable<LocationConnection>(item => item.FirstLocationId == location.Id || item.SecondLocationId == location.Id);
            await MainConnection.DeleteItems(connections);
        }

        /// <summary>
        /// Copies each wrapper's Index into the Order of the customer's allocation and writes the
        /// tour and all allocations. Wrappers without an allocation are skipped, and allocations
        /// without a wrapper keep their old Order.
        /// </summary>
        public async Task ReorderTour(Tour tour, List<CustomerTourWrapper> customersInTour)
        {
            if (tour == null || tour.Id == null || customersInTour == null)
            {
                return;
            }

            // Reloads all allocations of the tour, sync-deleted ones included, so they are written
            // back as well.
            tour.Allocations = await this.MainConnection.GetTable<TourAllocation>(alloc => alloc.TourId == tour.Id);
            foreach (var customerTourWrapper in customersInTour)
            {
                var tourAllocation = tour.Allocations.FirstOrDefault(alloc => alloc.CustomerId == customerTourWrapper.Customer.Id);
                if (tourAllocation == null)
                {
                    continue;
                }

                tourAllocation.Order = customerTourWrapper.Index;
                _synchronizationService.MarkForUpdate(tourAllocation);
            }

            _synchronizationService.MarkForUpdate(tour);

            await this.MainConnection.UpdateItem(tour);
            await this.MainConnection.UpdateItems(tour.Allocations);
        }
        #region PrivateMembers

        /// <summary>
        /// Runs as async void from the messenger, so a failure here is not seen by the sender. Only
        /// allocations whose status is still Inserted are removed; others stay in place.
        /// </summary>
        private async void OnCustomerDeleted(ItemDeleted<Customer> obj)
        {
            var customer = obj.Item;

            if (customer == null)
                return;

            var tourAllocations = await MainConnection.GetAllAsync<TourAllocation>(item => item.CustomerId == customer.Id && item.SyncStatus == SynchronizationStatus.Inserted);

            await MainConnection.DeleteItems(tourAllocations);
        }

        private List<Customer> FilterCustomerById(List<Customer> dirtyCustomers)
        {
            // Keeps customers whose Id starts with neither prefix.
            return dirtyCustomers.Where(dirtyCustomer => !dirtyCustomer.Id.StartsWith("77") && !dirtyCustomer.Id.StartsWith("64")).ToList();
        }

        /// <summary>
        /// Rebuilds _customers and _locations from the current tour; both are emptied first, and
        /// the method returns false when no tour is current.
        /// </summary>
        private async Task<bool> SetLocalData()
        {
            _customers = new List<CustomerTourWrapper>();
            _locations = new List<Location>();

            if (_currentTour == null)
            {
                return false;
            }

            _currentTour.Allocations = await GetValidAllocations(_currentTour);
            _currentTour.Allocations.Sort((a, b) => a.Order - b.Order);

            // Ausgewählte Tour in Kunden holen (bzw. DTO-Wrapper aus den Datensätzen erstellen)
            // Daraus wird das Gebiet für die Karte gemacht)
            var i = 0;
            foreach (var tourAllocation in _currentTour.Allocations)
            {
                var customer = await MainConnection.GetItem<Customer>(item => item.Id == tourAllocation.CustomerId);
                if (customer == null)
                {
                    continue;
                }

                if (customer.AddressId != null)
                {
                    await customer.LoadAddress(MainConnection);
                }

                // Numbers run 1, 2, 3… over the customers found, so unlike GetTourCustomers there
                // are no gaps.
                _customers.Add(new CustomerTourWrapper(++i, customer));
                if (customer.Address != null)
                {
                    // The address's location is added as loaded, without checking it.
                    _locations.Add(customer.Address.Location);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads all CurrentTour records dated today and returns the first one the user may read,
        /// or null when none qualifies.
        /// </summary>
        private async Task<CurrentTour> GetTodaysTour(User user, bool onlyMyTours)
        {
            var tours = await MainConnection.GetAllWithChildrenAsync<CurrentTour>(item => item.Date.Equals(DateTime.Today));
            return tours.FirstOrDefault(t => _userService.UserCanReadUserData(t.DistrictId, user, onlyMyTours));
        }
        #endregion
    }
}

/*
 * Provides the customer data layer over the local SQLite database. It reads customers with their
 * related rows, inserts and updates them, deletes them along with their dependents, and builds id
 * lists and grouped tree collections for other views. Object reads and writes go through
 * MainConnection, while the raw id queries use SQLite3 statements on SynchronousMainConnection.
 * Deletes and updates pass through the synchronization service, which records whether a customer
 * is inserted, updated or deleted locally. Long loads report progress through the CustomerLoaded
 * event, either directly or through CustomerLoadedCommand, which is handed to the database views.
 */
using MisaNor.Core.Commands;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Enumerations.Customers;
using MisaNor.Core.Exceptions;
using MisaNor.Core.Extensions;
using MisaNor.Core.Extensions.Models.Customers;
using MisaNor.Core.Models;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Core.Wrapper.Statistics;
using Prinonor.Common.Debugging;
using Prinonor.Common.Linq;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Extensions;
using Prinonor.Common.Sqlite.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Location = MisaNor.Core.Models.Common.Location;

namespace MisaNor.Core.Services.Customers
{
    /// <summary>
    /// MainConnection and SynchronousMainConnection come from DatabaseAware, which is built from
    /// the connection service passed to the constructor. Every query in this class goes through one
    /// of those two connections.
    /// </summary>
    public class CustomerService : DatabaseAware, ICustomerService
    {
        #region Member

        /// <summary>
        /// Used for nothing in this class beyond being stored; all persistence here goes through
        /// the inherited connections.
        /// </summary>
        private readonly IPersistenceService _persistenceService;

        /// <summary>
        /// Owns the sync state transitions. The calls made on it here are MarkForDelete,
        /// RecantDelete, MarkForUpdate and CheckIfDeleted.
        /// </summary>
        private readonly ISynchronizationService _synchronizationService;

        /// <summary>
        /// Supplies the settings counter for temporary ids, the current user's district, and the
        /// permission and sales-manager checks used by the filters below.
        /// </summary>
        private readonly IUserService _userService;

        /// <summary>
        /// Publishes an ItemDeleted message after a complete customer delete has been committed.
        /// </summary>
        private readonly IMvxMessenger _messenger;

        /// <summary>
        /// Receives missing-tour and missing-status flags, keyed by customer id.
        /// </summary>
        private readonly IUserIndicationService _userIndicationService;

        #endregion Member

        #region Constructor

        /// <summary>
        /// The connection service goes to the base class; the other services are kept in readonly
        /// fields and never replaced.
        /// </summary>
        public CustomerService(IDatabaseConnectionService connectionService, IPersistenceService persistenceService, ISynchronizationService synchronizationService, IUserService userService, IUserIndicationService userIndicationService, IMvxMessenger messenger) : base(connectionService)
        {
            this._persistenceService = persistenceService;
            this._synchronizationService = synchronizationService;
            this._userService = userService;
            this._userIndicationService = userIndicationService;
            this._messenger = messenger;
        }

        #endregion Constructor

        #region Properties

        public Customer CurrentCustomer { get; set; } = null;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the SyncStatus of the given non-null <see cref="Customer"/> to <see cref="SynchronizationStatus.Deleted"/>. <br/>
        /// If the item's SyncStatus value has previously been set to <see cref="SynchronizationStatus.Inserted"/>,
        /// the customer and all of its related data will be deleted as soon as this method is called. <br/>
        /// If the item's SyncStatus value is currently set to <see cref="SynchronizationStatus.Updated"/>,
        /// you explicitly have to specify a reason via <paramref name="reason"/> to mark the customer for deletion.  
        /// </summary>
        /// <param name="customer"></param>
        /// <param name="reason">The reason why this customer has to be deleted. Must not be empty if the <paramref name="customer"/>'s SyncStatus value is currently set to <see cref="SynchronizationStatus.Updated"/></param>
        /// <returns>null if the given customer could not be marked for deletion (e.g. since its SyncStatus-value is currently set to<see cref="SynchronizationStatus.Updated"/> and no reason has been specified) <br/>
        /// true if the customer has been marked for deletion <br/>
        /// false if the customer has been deleted</returns>
        public async Task<bool?> DeleteCustomer(Customer customer, string reason)
        {

            // A true result here selects the immediate full delete below. A false result leaves
            // the customer carrying a pending delete state, which the next steps either undo or
            // persist.
            bool delete = _synchronizationService.MarkForDelete(customer);

            // A server-known customer needs a reason. With a blank or whitespace reason, the mark
            // just made is undone and null tells the caller nothing changed. A blank reason does
            // not block the full delete of a customer for which MarkForDelete returned true.
            if (string.IsNullOrWhiteSpace(reason) && !delete)
            {
                _synchronizationService.RecantDelete(customer);
                return null;
            }

            if (delete)
            {
                // if the customer was previously marked as inserted and has to be deleted again
                // simply delete it (it never existed on the server and just hangs around locally)
                await DeleteCompleteCustomer(customer);
            }
            else
            {
                // it was not inserted before (but updated) so just save the reason. once the customer resynchronizes
                // he is going to be deleted since his status was set to SyncStatus.Delete
                customer.ChangeReason = reason;
                // A single row update persists both the reason and the state set by MarkForDelete.
                await MainConnection.UpdateItem(customer);
            }

            // Returns true after the full delete branch, and false after only the reason and state
            // were saved.
            return delete;
        }

        /// <summary>
        /// Deletes the given non-null <see cref="Customer"/> and all of its relations.
        /// The customer instance is then removed from memory and will be garbage collected automatically if not references anymore.
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        public async Task DeleteCompleteCustomer(Customer customer)
        {
            try
            {
                // All dependent deletes share one transaction, so a failure part way leaves no
                // half-deleted customer. The customer row goes first; the child tables are then
                // matched by customer.Id, which is still set on the in-memory object.
                await MainConnection.BeginTransaction();
                await MainConnection.DeleteItem(customer);
                await DeleteCustomerAttributes(customer.Id);
                await DeleteCustomerPartnerroleAssignments(customer.Id);
                await DeleteCustomerTextAllocations(customer.Id);
                await DeleteCustomerTourAllocations(customer.Id);
                await DeleteContactPersons(customer.Id);

                // ExtendedCustomerInfo is keyed by CustomerNumber, which holds the customer's Id.
                // It may not exist, hence the null check.
                var extendedCustomerInfo = await MainConnection.GetItem<ExtendedCustomerInfo>(item => item.CustomerNumber == customer.Id);
                if (extendedCustomerInfo != null)
                {
                    await MainConnection.DeleteItem(extendedCustomerInfo);
                }

                await MainConnection.Commit();

                // Published only after Commit, so subscribers never hear of a delete that was
                // rolled back.
                _messenger.Publish(new MessengerEvents.ItemDeleted<Customer>(this, customer));
            }
            catch (Exception e)
            {
                // Any exception, including one from Commit, triggers a rollback and logs the
                // message and stack trace. It is then rethrown to the caller with its original
                // stack.
                await MainConnection.Rollback();
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                throw;
            }
        }

        /// <summary>
        /// Sets the given <see cref="Customer"/>'s SyncStatus value to SynchronizationStatus.None. This will recant any pending synchronizations.
        /// </summary>
        /// <param name="customer"></param>
        /// <returns>true if the recant process was successful, false otherwise</returns>
        public async Task<bool> RecantCustomer(Customer customer)
        {
            // Only SyncStateException is turned into false. A database error from UpdateItem, or
            // any other exception type, propagates to the caller.
            bool res = true;
            try
            {
                // The update that follows writes the customer after RecantDelete. If RecantDelete
                // throws, nothing is written.
                _synchronizationService.RecantDelete(customer);
                await MainConnection.UpdateItem(customer);
            }
            catch (SyncStateException e)
            {
                Logger.Log(e.Message, Severity.Error);
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Deletes all <see cref="CustomerAttribute"/>s of this customer from the database.
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public async Task DeleteCustomerAttributes(string customerId)
        {
            // Loads the matching rows first and deletes them as one batch. The four sibling delete
            // helpers below use the same load-then-DeleteItems pattern, each for its own table.
            var attributes = await MainConnection.GetAllAsync<CustomerAttribute>(item => item.CustomerId.Equals(customerId));
            await MainConnection.DeleteItems(attributes);
        }

        /// <summary>
        /// Tries to find the <see cref="Customer"/> with the given Id in the local database and loads all of the relations. Returns null if its id is null or no customer could be found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Customer> GetCustomerById(string id)
        {
            // A null id returns before any query. An id with no stored row is logged and also
            // yields null.
            if (id == null) return null;
            var localCustomer = await MainConnection.GetItem<Customer>(item => item.Id == id);
            if (localCustomer == null)
            {
                Logger.Log($"[{id}] kein Customer lokal vorhanden");
                return null;
            }

            // Each relation is fetched with its own query: at least eight queries plus whatever
            // the three Load calls issue. This is meant for single customers rather than loops
            // over many.
            await localCustomer.LoadAddress(MainConnection);
            await localCustomer.LoadDistrict(MainConnection);
            await localCustomer.LoadRegion(MainConnection);
            // These are foreign-key lookups. A null or unmatched PaymentConditionId,
            // ShippingConditionId or GroupId leaves the property null instead of failing.
            localCustomer.PaymentCondition = await MainConnection.GetItem<PaymentCondition>(item => item.Id == localCustomer.PaymentConditionId);
            localCustomer.ShippingCondition = await MainConnection.GetItem<ShippingCondition>(item => item.Id == localCustomer.ShippingConditionId);
            // The collections come from GetTable filtered by this id, so a customer with no
            // attributes, contact persons, tour allocations or texts gets lists that may be empty.
            localCustomer.Attributes = await MainConnection.GetTable<CustomerAttribute>(item => item.CustomerId == id);

            localCustomer.ContactPersons = await MainConnection.GetTable<ContactPerson>(item => item.CustomerId == id);
            localCustomer.Group = await MainConnection.GetItem<CustomerGroup>(item => item.Id == localCustomer.GroupId);
            localCustomer.TourAllocation = await MainConnection.GetTable<TourAllocation>(item => item.CustomerId == id);
            localCustomer.Texts = await MainConnection.GetTable<CustomerTextAllocation>(item => item.CustomerId == id);

            return localCustomer;
        }

        /// <summary>
        /// Fires when a custoer was loaded
        /// </summary>
        public event SynchronizationEventHandler CustomerLoaded;

        /// <summary>
        /// Deletes all <see cref="CustomerPartnerroleAssignment"/>s of this customer from the database.
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public async Task DeleteCustomerPartnerroleAssignments(string customerId)
        {
            var items = await MainConnection.GetAllAsync<CustomerPartnerroleAssignment>(item => item.CustomerId.Equals(customerId));
            await MainConnection.DeleteItems(items);
        }

        /// <summary>
        /// Deletes all <see cref="CustomerTextAllocation"/>s of this customer from the database.
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public async Task DeleteCustomerTextAllocations(string customerId)
        {
            var items = await MainConnection.GetAllAsync<CustomerTextAllocation>(item => item.CustomerId.Equals(customerId));
            await MainConnection.DeleteItems(items);
        }

        /// <summary>
        /// Deletes all <see cref="TourAllocation"/>s of this customer from the database.
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public async Task DeleteCustomerTourAllocations(string customerId)
        {
            var items = await MainConnection.GetAllAsync<TourAllocation>(item => item.CustomerId.Equals(customerId));
            await MainConnection.DeleteItems(items);
        }

        /// <summary>
        /// Deletes all <see cref="ContactPerson"/>s of this customer from the database.
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public async Task DeleteContactPersons(string customerId)
        {
            var items = await MainConnection.GetAllAsync<ContactPerson>(item => item.CustomerId.Equals(customerId));
            await MainConnection.DeleteItems(items);
        }

        /// <summary>
        /// Gets the local copies of the <see cref="CustomerBonus"/> table
        /// </summary>
        /// <returns></returns>
        public async Task<List<CustomerBonus>> GetCustomerBonusValues(CancellationToken cancellationToken = default)
            => await MainConnection.GetTable<CustomerBonus>(null, false, true, cancellationToken);

        /// <summary>
        /// Generiert aus den lokalen Einstellungen eine neue KundenId. Dazu wird die letzte bekannte Nummer um eins hochgezählt.
        /// </summary>
        /// <returns></returns>
        public async Task<string> CreateTmpCustomerId()
        {
            // The counter is read from and written back to the user settings, so each call
            // continues from the last saved number.
            var settings = await _userService.LoadSettings();

            //Generate tmp customer number and save it on the settings obj --> increase customer number
            int parsed = 0;
            // A null counter starts from zero. A non-null value that is not an integer, including
            // an empty string, aborts with an exception before any id is built.
            if (settings.CustomerNumber != null && !int.TryParse(settings.CustomerNumber, out parsed))
                throw new Exception($"Die Kundennummer {settings.CustomerNumber} für Bezirk {_userService.CurrentUser.DistrictId} konnte nicht geparsed werden");

            // Worked example: DistrictId "12" with stored counter "41" gives parsed 42 and the id
            // "120000042". D7 pads the counter to seven digits and only grows longer once it
            // exceeds 9999999. A null counter yields counter 1, so "120000001".
            string stringId = string.Format("{0}{1:D7}", _userService.CurrentUser.DistrictId, ++parsed);
            settings.CustomerNumber = parsed.ToString();
            // The incremented counter is saved before the id is returned, so a second call yields
            // the next number even if the first id is never used.
            await _userService.SaveSettings(settings);
            return stringId;
        }

        /// <summary>
        /// Builds the partner-role view of one customer: the customer itself plus, for each
        /// assigned role, the customer that fills it.
        /// </summary>
        public async Task<CustomerPartnerroleAssortment> GetCustomerAssortmentByCustomerId(string customerId)
        {
            var partnerroleAssignments = await LoadCustomerPartnerroleAssignments(customerId);
            // The ids of all assigned partners and of the main customer go into one set. A
            // customer assigned to several roles, or to itself, is therefore loaded only once, in
            // a single query.
            var customerIds = partnerroleAssignments.Values.ToSet();
            customerIds.Add(customerId);

            var customers = await LoadCustomersByIds(customerIds);

            // The main customer must exist locally. Otherwise null is returned, even if
            // assignments exist.
            var selectedCustomer = customers.FirstOrDefault(c => c.Id == customerId);
            if (selectedCustomer == null)
            {
                return null;
            }

            var differingAssignments = new Dictionary<CustomerPartnerrole, Customer>();
            foreach (var partnerrolePair in partnerroleAssignments)
            {
                var partnerrole = partnerrolePair.Key;
                var assignedCustomerId = partnerrolePair.Value;

                // A role whose assigned customer has no local row falls back to the main customer.
                // For example, roles R1 to "A" and R2 to "X", with only "A" and the main customer
                // stored, map R2 to the main customer.
                var customer = customers.FirstOrDefault(c => c.Id == assignedCustomerId) ?? selectedCustomer;
                differingAssignments[partnerrole] = customer;
            }

            return new CustomerPartnerroleAssortment(selectedCustomer, differingAssignments);
        }


        /// <summary>
        /// Loads the customers whose Id is in the list, then completes Address, each allocation's
        /// Tour, and each attribute's value and name, one query at a time.
        /// </summary>
        private async Task<IList<Customer>> LoadCustomersByIds(IEnumerable<string> customerIds)
        {
            // Materialises the ids once, so Contains in the query expression sees a concrete list
            // and a lazy sequence is not enumerated again.
            var idList = customerIds as IList<string> ?? customerIds.ToList();
            var connection = MainConnection;
            var customers = await connection.GetAllWithChildrenAsync<Customer>(c => idList.Contains(c.Id));

            // HACK: why isnt there a function to load only children of list items for linq?
            foreach (var customer in customers)
            {
                // Unlike GetCustomerById, the result of LoadAddress is assigned back to Address
                // here.
                customer.Address = await customer.LoadAddress(connection);
                if (customer.TourAllocation != null)
                {
                    foreach (var tourAllocation in customer.TourAllocation)
                    {
                        // GetChildAsync fills the Tour property of the allocation it is given,
                        // costing one query per allocation.
                        await connection.GetChildAsync(tourAllocation, alloc => alloc.Tour);
                    }
                }

                foreach (var attribute in customer.Attributes)
                {
                    // No value list is passed, so each attribute costs its own lookup query. The
                    // name lookup runs only when a name id is set.
                    attribute.AttributeValue = await GetCustomerAttributeValueForAttribute(attribute);
                    if (attribute.AttributeNameId.HasValue)
                        attribute.AttributeName = await connection.GetAsync<CustomerAttributeName>(attribute.AttributeNameId);
                }
            }

            return customers;
        }

        /// <summary>
        /// Finds the value row matching both the attribute's name id and its raw Value. Passing
        /// allValues searches that list in memory instead of querying, which GetAllCustomers uses
        /// to avoid one query per attribute. Errors are logged and turned into null, the same
        /// result as no match; a null attribute also gives null.
        /// </summary>
        public async Task<CustomerAttributeValue> GetCustomerAttributeValueForAttribute(CustomerAttribute attribute, List<CustomerAttributeValue> allValues = null)
        {
            if (attribute == null)
                return null;
            
            try
            {
                if (allValues == null)
                {
                    return await MainConnection.GetItem<CustomerAttributeValue>(a =>
                        a.AttributeNameId == attribute.AttributeNameId && a.Value == attribute.Value);
                }
                else
                {
                    return allValues.FirstOrDefault(a => 
                        a.AttributeNameId == attribute.AttributeNameId && a.Value == attribute.Value);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                return null;
            }
        }

        /// <summary>
        /// Loads all Customer Partnerrole Assignments for the given Customer Id
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        private async Task<IDictionary<CustomerPartnerrole, string>> LoadCustomerPartnerroleAssignments(string customerId)
        {
            // Loads all the partnerrole assignments for this customer
            var assignments = await MainConnection.GetAllAsync<CustomerPartnerroleAssignment>(a => a.CustomerId == customerId);
            // ToDictionary throws ArgumentException if two stored assignments of this customer
            // share a Role, so one assignment per role is expected. AddCustomerAssortment keeps to
            // that by reusing the existing row for a role.
            return assignments.ToDictionary(a => a.Role, a => a.AssignedCustomerId);
        }

        /// <summary>
        /// Filters out all customers with ids starting with 77 or 64. These will only be displayed in sales managers mode!
        /// </summary>
        /// <param name="customers"></param>
        /// <returns></returns>
        private List<Customer> FilterCustomerIds(List<Customer> customers)
        {
            // Customers with a null Id are dropped too. Only the start of the id is checked:
            // "7712345" and "0641234" are removed, while "1770000" stays.
            return customers.Where(dirtyCustomer =>
                    dirtyCustomer.Id != null &&
                    !dirtyCustomer.Id.StartsWith("77") &&
                    !dirtyCustomer.Id.StartsWith("64") &&
                    !dirtyCustomer.Id.StartsWith("077") &&
                    !dirtyCustomer.Id.StartsWith("064"))
                .ToList();
        }

        /// <summary>
        /// Fetches locally available customer objects including their full address object from the database.
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="filterCustomerIds"></param>
        /// <param name="user"></param>
        /// <param name="district"></param>
        /// <param name="withAllChildren"></param>
        /// <param name="withTourAllocations"></param>
        /// <returns></returns>
        [Obsolete("Diese Methode ist ein wahres performance-fressendes Monster und sollte niemals verwendet werden! Dafür Datenbank-Views anlegen oder erweitern!")]
        public async Task<List<Customer>> GetAllCustomers(bool includeDeleted = false, bool filterCustomerIds = true, User user = null, string district = null, bool withAllChildren = true, bool withTourAllocations = false, CancellationToken cancellationToken = default)
        {
            // Timing is logged at the end. A cancelled run returns before the stopwatch is stopped
            // or logged.
            Stopwatch watch = Stopwatch.StartNew();

            // A blank district loads every customer; otherwise only that district's rows are
            // loaded.
            var customers = string.IsNullOrWhiteSpace(district) 
                ? await MainConnection.GetTable<Customer>(null, false, true, cancellationToken)
                : await MainConnection.GetTable<Customer>(item => item.DistrictId == district, false, true, cancellationToken);

            // Lookup tables are loaded whole, once, and matched in memory per customer below. They
            // stay null when the flags do not ask for them, and their later uses sit behind the
            // same flags.
            List<ShippingCondition> shippingConditions = null;
            List<CustomerGroup> customerGroups = null;
            List<CustomerAttribute> allAttributes = null;
            List<TourAllocation> allTourAllocations = null;
            List<Tour> tours = null;
            List<CustomerAttributeValue> attributeValues = null;

            if (withAllChildren)
            {
                shippingConditions = await MainConnection.GetTable<ShippingCondition>(null, false, true, cancellationToken);
                customerGroups = await MainConnection.GetTable<CustomerGroup>(null, false, true, cancellationToken);
                allAttributes = await MainConnection.GetTable<CustomerAttribute>(null, false, true, cancellationToken);
                attributeValues = await MainConnection.GetTable<CustomerAttributeValue>(null, false, true, cancellationToken);
            }

            // Tours and allocations are needed for either flag, because both paths below attach
            // Tour objects.
            if (withTourAllocations || withAllChildren)
            {
                allTourAllocations = await MainConnection.GetTable<TourAllocation>(null, false, true, cancellationToken);
                tours = await MainConnection.GetTable<Tour>(null, false, true, cancellationToken);
            }

            // Permission and management-view filtering happen before any per-customer work, so
            // hidden customers cost no further queries. The user argument may be null and is
            // passed through as is.
            customers = customers.Where(c => _userService.UserCanReadUserData(c.DistrictId, user) && !c.HideInManagementView).ToList();

            if (filterCustomerIds)
            {
                customers = FilterCustomerIds(customers);
            }

            // step counts customers processed so far and maxSteps is the total after filtering.
            // Listeners therefore see 1 of N up to N of N; for example, the third of ten customers
            // reports 3 of 10.
            int step = 0;
            int maxSteps = customers.Count;
            foreach (var customer in customers)
            {
                // Cancellation returns the customers as filtered so far, without the final delete
                // filter below. Customers not yet reached also lack their address and children.
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return customers;
                }

                await customer.LoadAddress(MainConnection);

                // Raised after the address is loaded but before the other children are attached.
                // The customer itself is the sender.
                CustomerLoaded?.Invoke(customer, new SynchronizationEventArgs(string.Empty, ++step, maxSteps));

                // Handles allocations already present on the customer. With withAllChildren the
                // list is replaced again below, so this block decides the result only when
                // withTourAllocations alone is set.
                if (withAllChildren || withTourAllocations)
                {
                    if (customer.TourAllocation != null)
                    {
                        if (!includeDeleted)
                            customer.TourAllocation = customer.TourAllocation
                                .Where(tA => !_synchronizationService.CheckIfDeleted(tA))
                                .ToList();

                        foreach (var tourAllocation in customer.TourAllocation)
                        {
                            // Only missing Tours are filled. An unknown TourId leaves Tour null.
                            if (tourAllocation.Tour == null)
                                tourAllocation.Tour = tours.Where(t => t.Id == tourAllocation.TourId).FirstOrDefault();
                        }
                    }
                }

                // Without withAllChildren, the customer keeps only its address and allocation
                // data, and the lookup lists below, which are null in that case, are never
                // touched.
                if (!withAllChildren)
                    continue;

                // These are in-memory filters over the lists loaded once. A customer without rows
                // gets an empty Attributes list, so the null check further down does not skip it.
                customer.Attributes = allAttributes.Where(item => item.CustomerId == customer.Id).ToList();
                // This replaces the list above with the allocations of the customer, again leaving
                // out deleted ones unless requested, and assigns their Tour.
                customer.TourAllocation = allTourAllocations.Where(item => item.CustomerId == customer.Id && (includeDeleted || !_synchronizationService.CheckIfDeleted(item))).ToList();
                foreach (var tourAllocation in customer.TourAllocation)
                    tourAllocation.Tour ??= tours.FirstOrDefault(t => t.Id == tourAllocation.TourId);
                // A null or unknown GroupId or ShippingConditionId leaves Group or
                // ShippingCondition null.
                customer.Group = customerGroups.Where(item => item.Id == customer.GroupId).FirstOrDefault();

                customer.ShippingCondition = shippingConditions.Where(item => item.Id == customer.ShippingConditionId).FirstOrDefault();
                // District is still loaded with one query per customer.
                await customer.LoadDistrict(MainConnection);

                if (customer.Attributes != null)
                {
                    foreach (var customerAttribute in customer.Attributes)
                    {
                        if (customerAttribute.AttributeValue == null)
                        {
                            // Uses the preloaded value list, so no query runs here. Only
                            // attributes that have no value yet are resolved.
                            customerAttribute.AttributeValue = await GetCustomerAttributeValueForAttribute(customerAttribute, attributeValues);
                        }
                    }
                }

            }

            // Without includeDeleted, a customer drops out both when the sync state reports it
            // deleted and when IsDeleted carries any flag other than None.
            customers = customers.Where(item => includeDeleted || (!_synchronizationService.CheckIfDeleted(item) && item.IsDeleted == CustomerDeleteFlag.None)).ToList();

            watch.Stop();
            watch.Log();

            return customers;

        }

        /// <summary>
        /// Created once on first access and reused, so the views built in other methods all share
        /// one command instance.
        /// </summary>
        public ICommand CustomerLoadedCommand
        {
            get
            {
                _customerLoadedCommand = _customerLoadedCommand ?? new MvxCommand<SynchronizationEventArgs>(DoCustomerLoadedCommand);
                return _customerLoadedCommand;
            }
        }
        
        private void DoCustomerLoadedCommand(SynchronizationEventArgs args)
        {
            // Relays a view's progress through CustomerLoaded. If args.Item is not a Customer, the
            // sender becomes null through the as cast.
            CustomerLoaded?.Invoke(args.Item as Customer, args);    
        }

        /// <summary>
        /// Applies the same id prefix rules as FilterCustomerIds, plus the management-view,
        /// delete-flag and district-permission checks. With includeSyncStateDeleted false,
        /// customers the sync state reports deleted are removed as well; true keeps them.
        /// </summary>
        private List<Customer> FilterCustomers(List<Customer> customers, bool includeSyncStateDeleted = true)
        {
            return customers.Where(c =>
                c.Id != null &&
                !c.Id.StartsWith("77") &&
                !c.Id.StartsWith("64") &&
                !c.Id.StartsWith("077") &&
                !c.Id.StartsWith("064") &&
                !c.HideInManagementView &&
                c.IsDeleted == CustomerDeleteFlag.None &&
                _userService.UserCanReadUserData(c.DistrictId) &&
                (includeSyncStateDeleted || !_synchronizationService.CheckIfDeleted(c)))
                .ToList();
        }

        /// <summary>
        /// Backing field for CustomerLoadedCommand; it stays null until the property is first read.
        /// </summary>
        private ICommand _customerLoadedCommand;

        /// <summary>
        /// Returns all customers for the check customers at the top of the salespage.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<Customer>> GetCustomersInDatabaseView(CancellationToken cancellationToken = default)
        {
            Stopwatch watch = Stopwatch.StartNew();

            // The view receives the command so it can report progress while reading. Filtering
            // happens afterwards in memory.
            var customerAddress = new CustomerAddressView(CustomerLoadedCommand);
            var res = await customerAddress.FetchViewData(SynchronousMainConnection, null, cancellationToken);
            // Passing false also removes customers whose sync state is deleted, whereas
            // GetCustomersForManagementView keeps them.
            res = FilterCustomers(res, false);

            watch.Log();
            return res;
        }

        /// <summary>
        /// Returns all customers in the management view.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<Customer>> GetCustomersForManagementView(CancellationToken cancellationToken = default)
        {
            Stopwatch watch = Stopwatch.StartNew();

            var customerManagementDbView = new CustomerManagementDbView(CustomerLoadedCommand);
            var res = await customerManagementDbView.FetchViewData(SynchronousMainConnection, MainConnection, cancellationToken);
            // The default includeSyncStateDeleted keeps customers with a pending delete visible in
            // the management list.
            res = FilterCustomers(res);

            watch.Log();
            return res;
        }


        /// <summary>
        /// Adds a user indication to all customers without a tour
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>

        public async Task ShowAllCustomersWithoutTour(CancellationToken cancellationToken = default)
        {
            // The default flags load all children, so each customer's TourAllocation is built from
            // the allocation table for its id, minus sync-deleted rows. The CustomerId check
            // inside Any then only re-confirms that the list is non-empty.
            var allCustomers = await GetAllCustomers();

            if (allCustomers != null)
            {
                foreach (var customer in allCustomers)
                {
                    bool hasTour = customer.TourAllocation.Any(row => row.CustomerId == customer.Id);
                    
                    // Every customer gets an update call: false when it has no allocation and true
                    // when it has one, so customers that have a tour are sent as well.
                    if (!hasTour)
                     await _userIndicationService.UpdateIndication(IndicationFlavor.MissingTourAllocation, customer.Id, false, customer.Name);
                    else
                     await _userIndicationService.UpdateIndication(IndicationFlavor.MissingTourAllocation, customer.Id, true, customer.Name);
                }
            }
        }

        /// <summary>
        /// Adds a user indication to all customers without a status
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task ShowAllCustomerWithoutStatusAttribute(CancellationToken cancellationToken = default)
        {
            // With the default flags, every returned customer has Attributes set by the in-memory
            // filter, so Any runs on a list that may be empty.
            var allCustomers = await GetAllCustomers();

            if (allCustomers != null)
            {
                foreach (var customer in allCustomers)
                {
                    // A customer counts as having a status when any attribute carries the status
                    // name id, whatever its value.
                    bool hasStatus = customer.Attributes.Any(row => row.AttributeNameId == (int)AttributeNames.STATUS);

                    if (!hasStatus)
                        await _userIndicationService.UpdateIndication(IndicationFlavor.MissingCustomerState, customer.Id, false, customer.Name);
                    else
                        await _userIndicationService.UpdateIndication(IndicationFlavor.MissingCustomerState, customer.Id, true, customer.Name);
                }
            }
        }
        
        public async Task<IEnumerable<Customer>> GetAllCustomersContainingKey(string key)
        {
            // Matching is a case-insensitive substring search in memory over the fully loaded
            // list. An empty key matches every customer, because IndexOf of an empty string
            // returns 0.
            var allCustomers = await GetAllCustomers();
            // The query is lazy: it runs when the caller enumerates the result, and again on each
            // further enumeration, always against the list loaded here.
            return from customer in allCustomers
                where customer.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      customer.Address.Location.Street.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      customer.Address.Location.PostalCode.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      customer.Address.Location.City.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      customer.Address.Phone.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0
                select customer;
        }
        
        /// <summary>
        /// Writes an edited customer over its stored copy, touching the parts GetChanges reports as
        /// changed. Once changes are found, the customer row and the fax number are written as
        /// well. isPending true skips marking the customer for a sync update.
        /// </summary>
        public async Task UpdateCustomer(Customer customer, bool isPending = false)
        {
            if (customer == null)
            {
                throw new ArgumentException("customer == null");
            }

            // The stored copy, with its relations, is the baseline for the change check.
            var localCustomer = await GetCustomerById(customer.Id);

            // Sales statistics are cleared on both copies, so both enter GetChanges with the same
            // null value.
            customer.ArticleSalesStatistics = null;

            if (localCustomer != null)
            {
                localCustomer.ArticleSalesStatistics = null;
            }

            // changes is keyed by type (Customer, Address, ExtendedCustomerInfo). A null result
            // ends the method before any write.
            var changes = localCustomer.GetChanges(customer);
            if (changes == null)
            {
                Logger.Log("Changes == null");
                return;
            }

            //Check if the update customer bonus sum or percentage changed 
            //then the campaign bonus agreement exception handling has to be set
            if (localCustomer.BonusSumValue != customer.BonusSumValue || localCustomer.BonusPercentage != customer.BonusPercentage)
            {
                // Any difference in bonus sum value or percentage sets this global flag. It is set
                // before any write and stays set even if a later write fails.
                GlobalConstants.DoUpdateBonusAgreement = true;
            }

            // Resolved from the MvvmCross container at call time rather than injected through the
            // constructor.
            ITourService tourService = Mvx.IoCProvider.Resolve<ITourService>();

            if (changes.ContainsKey(typeof(Customer)))
            {
                if (!isPending)
                {
                    _synchronizationService.MarkForUpdate(customer);
                }

                // Fills an empty address e-mail from the attributes before the attributes are
                // rewritten.
                CreatePlaceholderMail(customer);
                // Attributes are replaced wholesale: all stored rows for the customer are deleted,
                // then the current in-memory list is written. Removed attributes disappear and new
                // ones are added.
                var attrs = await MainConnection.GetTable<CustomerAttribute>(item => item.CustomerId == customer.Id);
                await MainConnection.DeleteItems(attrs, false);
                await MainConnection.UpdateItems(customer.Attributes, false);
            }

            if (changes.ContainsKey(typeof(Address)))
            {
                if (!isPending)
                {
                    _synchronizationService.MarkForUpdate(customer);
                }

                // A changed address invalidates the geocode. Coordinates reset to 0 with
                // LocationCalculated false, and routes for this location are removed before the
                // address and location rows are written.
                customer.Address.Location.Latitude = 0;
                customer.Address.Location.Longitude = 0;
                customer.Address.Location.LocationCalculated = false;

                await tourService.RemoveAllRoutesByLocation(customer.Address.Location);

                await MainConnection.UpdateItem(customer.Address);
                await MainConnection.UpdateItem(customer.Address.Location);
            }
            // The customer row is written whenever any change was found, even if only the extended
            // info differed.
            await MainConnection.UpdateItem(customer);
            if (changes.ContainsKey(typeof(ExtendedCustomerInfo)))
            {
                // Creates or overwrites the extended info row for this customer.
                await CreateExtendedCustomerInfo(customer);
            }

            // The fax number lives on a separate allocation row. The default fax usage of this
            // address names a Consnumber, and the fax allocation with that Consnumber receives the
            // address's Fax. With no usage row, consumber is null, so the lookup can only match an
            // allocation whose Consnumber is null.
            var faxAllocations = await MainConnection.GetTable<FaxAddressAllocation>(item =>
                item.AddressId == customer.AddressId);
            var usages = await MainConnection.GetTable<PhoneUseAllocation>(item =>
                item.CommType == "FAX" &&
                item.CommUsage == "AD_DEFAULT" &&
                item.AddressId == customer.AddressId);
            var consumber = usages.FirstOrDefault()?.Consnumber;
            var fax = faxAllocations.FirstOrDefault(item => item.Consnumber == consumber);
            if (fax != null)
            {
                fax.Fax = customer.Address.Fax;
                await MainConnection.UpdateItem(fax);
                
            }
        }

        /// <summary>
        /// Stores a new customer locally in the order Location, Address, Customer. After each
        /// write, the child's Id is copied into its parent's foreign key.
        /// </summary>
        public async Task InsertCustomer(Customer customer)
        {
            // Set before any write, so the stored row carries Inserted from the start.
            customer.SyncStatus = SynchronizationStatus.Inserted;
            CreatePlaceholderMail(customer);

            await MainConnection.UpdateItem(customer.Address.Location);
            customer.Address.LocationId = customer.Address.Location.Id;
            await MainConnection.UpdateItem(customer.Address);
            customer.AddressId = customer.Address.Id;
            await MainConnection.UpdateItem(customer);

            await CreateExtendedCustomerInfo(customer);
            // Without attributes, the method ends right after the extended info is written.
            if (customer.Attributes == null)
                return;

            foreach (var attribute in customer.Attributes)
            {
                // Attributes added before the customer had its id are written under it here.
                attribute.CustomerId = customer.Id;
                await MainConnection.UpdateItem(attribute);
            }
        }

        /// <summary>
        /// Upserts the ExtendedCustomerInfo for a customer from its note, bonus note and match
        /// code. A new row starts as Inserted. When a row with this CustomerNumber exists, its Id
        /// and ExternalId are copied so the write targets that row, and the state becomes Updated.
        /// </summary>
        private async Task CreateExtendedCustomerInfo(Customer customer)
        {
            ExtendedCustomerInfo extndInfo = new ExtendedCustomerInfo
            {
                CustomerNumber = customer.Id,
                Notice = customer.Note,
                BonusNotice = customer.NoteBonusAgreement,
                MatchCode = customer.MatchCode,
                SyncStatus = SynchronizationStatus.Inserted
            };

            var localExtendedInfo =
                await MainConnection.GetItem<ExtendedCustomerInfo>(info => info.CustomerNumber == customer.Id);
            if (localExtendedInfo != null)
            {
                extndInfo.Id = localExtendedInfo.Id;
                extndInfo.ExternalId = localExtendedInfo.ExternalId;
                extndInfo.SyncStatus = SynchronizationStatus.Updated;
            }

            await this.MainConnection.UpdateItem(extndInfo);
        }

        #endregion Methods

        #region Methods: Debugging & Others

        /// <summary>
        /// get all extended customer infos
        /// </summary>
        /// <returns></returns>
        public Task<List<ExtendedCustomerInfo>> GetAllExtendedCustomerInfos(Expression<Func<ExtendedCustomerInfo, bool>> func = null, CancellationToken cancellationToken = default)
        {
            // A null filter returns the whole table.
            return MainConnection.GetTable(func, false, true, cancellationToken);
        }

        /// <summary>
        /// Loads all existing <see cref="CustomerAttributeValue"/>s and returns them.
        /// </summary>
        /// <returns></returns>
        public async Task<List<CustomerAttributeValue>> GetAllCustomerAttributeValues(CancellationToken cancellationToken = default)
        {
            // Each value with a name id costs one extra query for its name. Values without one
            // keep AttributeName unset.
            var table = await MainConnection.GetTable<CustomerAttributeValue>(null, false, true, cancellationToken);
            foreach (var value in table)
            {
                if (value.AttributeNameId != null)
                    value.AttributeName =
                        await MainConnection.GetItem<CustomerAttributeName>(item => item.Id == value.AttributeNameId, false, true, cancellationToken);
            }

            return table;
        }

        /// <summary>
        /// Compares two <see cref="Customer"/>s and returns true if all their attributes are equal.
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public bool CompareCustomers(Customer c1, Customer c2)
        {
            // Attribute lists are compared by position, so the same attributes in a different
            // order count as different. If either list is null, attributes are not compared at
            // all. A missing AttributeValue compares as a null name id and a null value.
            if (c1.Attributes != null && c2.Attributes != null)
            {
                if (c1.Attributes.Count == c2.Attributes.Count)
                {
                    for (int i = 0; i < c1.Attributes.Count; i++)
                    {
                        int? id1 = c1.Attributes[i].AttributeValue?.AttributeNameId;
                        string val1 = c1.Attributes[i].AttributeValue?.Value;

                        int? id2 = c2.Attributes[i].AttributeValue?.AttributeNameId;
                        string val2 = c2.Attributes[i].AttributeValue?.Value;
                        if (id1 != id2 || !string.Equals(val1, val2))
                            return false;
                    }
                }
                else
                    return false;
            }


            // bonus ends true when both percentages are null, or when both are set and differ by
            // less than double.Epsilon, which in practice means exactly equal. One set and one
            // null gives false: 2.5 and 2.5 give true, 2.5 and null give false.
            bool bonus = !c1.BonusPercentage.HasValue && !c2.BonusPercentage.HasValue;

            if (!c1.BonusPercentage.HasValue && c2.BonusPercentage.HasValue)
                bonus = false;

            if (c1.BonusPercentage.HasValue && !c2.BonusPercentage.HasValue)
                bonus = false;

            if (!bonus)
            {
                bonus = c2.BonusPercentage.HasValue && c1.BonusPercentage.HasValue
                        && Math.Abs(c1.BonusPercentage.Value - c2.BonusPercentage.Value) < double.Epsilon;
            }

            // The remaining strings use ordinal equality, so case differences count.
            // BonusTurnoverValue goes through static object Equals.
            return c1.Address.Equals(c2.Address) &&
                   c1.BillInPackage == c2.BillInPackage &&
                   string.Equals(c1.MatchCode, c2.MatchCode) &&
                   Equals(c1.BonusTurnoverValue, c2.BonusTurnoverValue) &&
                   string.Equals(c1.LanguageCode, c2.LanguageCode) &&
                   string.Equals(c1.SapLanguageCode, c2.SapLanguageCode) &&
                   string.Equals(c1.Currency, c2.Currency) &&
                   string.Equals(c1.TaxNumber, c2.TaxNumber) &&
                   bonus &&
                   string.Equals(c1.InternationalLocNr, c2.InternationalLocNr) &&
                   string.Equals(c1.UstIdNr, c2.UstIdNr) &&
                   string.Equals(c1.Incoterms1, c2.Incoterms1) &&
                   string.Equals(c1.Incoterms2, c2.Incoterms2) &&
                   string.Equals(c1.Note, c2.Note);
        }

        /// <summary>
        /// Compares all customers with their 'Address'-sub-items agains the local customer objects and returns a
        /// list of strings containing all changed values.
        /// </summary>
        /// <param name="newCustomer"></param>
        /// <param name="oldCustomer"></param>
        /// <returns></returns>
        public List<string> ValidateChanges(Customer newCustomer, Customer oldCustomer, bool caseSensitive = false)
        {
            //Inserted objects do not have to be checked
            if (newCustomer.SyncStatus == SynchronizationStatus.Inserted && oldCustomer.SyncStatus == SynchronizationStatus.Inserted)
            {
                // Both sides Inserted returns null rather than an empty list, so callers have to
                // tell null apart from no changes.
                return null;
            }

            // Collects German field labels for every address and location field that differs.
            // Nothing outside Address and its Location is compared.
            List<string> changes = new List<string>();

            //+++++++Address+++++
            var newAddress = newCustomer.Address;
            var oldAddress = oldCustomer.Address;

            // Both addresses null counts as no change. If only one is missing, a single entry is
            // returned at once without comparing fields.
            if (newAddress == null && oldAddress == null)
            {
                return changes;
            }
            else
            {
                if (oldAddress == null)
                {
                    changes.Add("Neues Adressobjekt hinzugefügt");
                    return changes;
                }
                if (newAddress == null)
                {
                    changes.Add("Adressobjekt entfernt");
                    return changes;
                }

                //Lowercase must be considered!
                var comparisonType = caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
                // By default case is ignored under the current culture, so "Main St" and "main st"
                // match; caseSensitive true makes them differ. Two nulls are equal, while null
                // against a value is a change.
                if (!string.Equals(newAddress.Salutation, oldAddress.Salutation, comparisonType))
                {
                    changes.Add("Anrede");
                }
                if (!string.Equals(newAddress.Name1, oldAddress.Name1, comparisonType))
                {
                    changes.Add("Name1");
                }
                if (!string.Equals(newAddress.Name2, oldAddress.Name2, comparisonType))
                {
                    changes.Add("Name2");
                }
                if (!string.Equals(newAddress.Name3, oldAddress.Name3, comparisonType))
                {
                    changes.Add("Name3");
                }
                if (!string.Equals(newAddress.Name4, oldAddress.Name4, comparisonType))
                {
                    changes.Add("Name4");
                }
                if (!string.Equals(newAddress.Sex, oldAddress.Sex, comparisonType))
                {
                    changes.Add("Geschlecht");
                }

                //+++++Location++++
                var newLocation = newAddress.Location;
                var oldLocation = oldAddress.Location;

                // Null handling repeats one level down. When both Locations are null, only the
                // address field labels already collected are returned.
                if (newLocation == null && oldLocation == null)
                {
                    return changes;
                }
                else
                {
                    if (oldLocation == null)
                    {
                        changes.Add("Location entfernt");
                        return changes;
                    }
                    if (newLocation == null)
                    {
                        changes.Add("Location entfernt");
                        return changes;
                    }

                    if (!string.Equals(newLocation.City, oldLocation.City, comparisonType))
                    {
                        changes.Add("Stadt");
                    }
                    if (!string.Equals(newLocation.PoBox, oldLocation.PoBox, comparisonType))
                    {
                        changes.Add("Postfach");
                    }
                    if (!string.Equals(newLocation.CountryCode, oldLocation.CountryCode, comparisonType))
                    {
                        changes.Add("Länderschlüssel");
                    }
                    if (!string.Equals(newLocation.PoboxPostalCode, oldLocation.PoboxPostalCode, comparisonType))
                    {
                        changes.Add("PLZ: Postfach");
                    }
                    if (!string.Equals(newLocation.PostalCode, oldLocation.PostalCode, comparisonType))
                    {
                        changes.Add("PLZ");
                    }
                    if (!string.Equals(newLocation.Street, oldLocation.Street, comparisonType))
                    {
                        changes.Add("Straße");
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Gets all <see cref="CustomerReason"/>s from the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<CustomerReason>> GetAllCustomerReasons<T>(CancellationToken cancellationToken = default)
            where T : CustomerReason, new()
        {
            // T selects the concrete reason table. Its rows are copied into a list typed as the
            // base class.
            var list = await MainConnection.GetTable<T>(null, false, true, cancellationToken);
            return new List<CustomerReason>(list);
        }
        
        public async Task<List<CustomerTextAllocation>> GetCustomerTextAllocationsForCustomer(string customerId, CancellationToken cancellationToken = default)
        {
            // The customer is loaded once and shared by every allocation. A missing customer
            // leaves Customer null on each of them.
            var ctas = await MainConnection.GetTable<CustomerTextAllocation>(cta => cta.CustomerId == customerId, false, true, cancellationToken);
            var customer = await MainConnection.GetItem<Customer>(c => c.Id == customerId, false, true, cancellationToken);
            foreach (var alloc in ctas)
            {
                // Cancellation returns all allocations; those not reached yet lack their customer,
                // line and section.
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return ctas;
                }

                alloc.Customer = customer;
                // Two lookups per allocation, so the cost grows linearly with the number of texts.
                alloc.CustomerTextLine = await MainConnection.GetItem<CustomerTextLine>(item => item.Id == alloc.CustomerTextLineId, false, true, cancellationToken);
                alloc.CustomerTextSection = await MainConnection.GetItem<CustomerTextSection>(section => section.Id == alloc.CustomerTextSectionId, false, true, cancellationToken);
            }

            return ctas;
        }

        /// <summary>
        /// Gets all <see cref="CustomerGroup"/>s from the database.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<CustomerGroup>> GetAllCustomerGroups(CancellationToken cancellationToken = default)
            => await MainConnection.GetTable<CustomerGroup>(null, false, true, cancellationToken);

        /// <summary>
        /// Gets all <see cref="CustomerAttributeName"/>s from the database.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<CustomerAttributeName>> GetAllAttributeNames(CancellationToken cancellationToken = default)
            => await MainConnection.GetTable<CustomerAttributeName>(null, false, true, cancellationToken);

        /// <summary>
        /// Assigns the assigned customer (customerid column) to the given partnerrole of the customer
        /// and marks the main customer for update.
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="assignedCustomerId"></param>
        /// <param name="partnerrole"></param>
        /// <returns></returns>
        public async Task AddCustomerAssortment(string customerId, string assignedCustomerId, CustomerPartnerrole partnerrole)
        {
            // Keeps one assignment per role: an existing row for the role is reused and repointed,
            // otherwise a new one is created. This path never creates a duplicate role for
            // LoadCustomerPartnerroleAssignments.
            var assignments = await MainConnection.GetTable<CustomerPartnerroleAssignment>(item => item.CustomerId == customerId);
            var assignment = assignments.FirstOrDefault(item => item.Role == partnerrole) ??
                             new CustomerPartnerroleAssignment
                             {
                                 CustomerId = customerId,
                                 Role = partnerrole
                             };

            assignment.AssignedCustomerId = assignedCustomerId;
            await MainConnection.UpdateItem(assignment);

            // The assortment is reloaded to obtain the main customer row, which is then marked for
            // update and written.
            var customer = await GetCustomerAssortmentByCustomerId(customerId);
            _synchronizationService.MarkForUpdate(customer.MainCustomer);
            await MainConnection.UpdateItem(customer.MainCustomer);
        }

        /// <summary>
        /// Returns true when, for each of the three years, bonus percentage and bonus sum are
        /// either both empty (null or zero) or both set. Percentage 3 with sum null fails on the
        /// second check of that pair. Percentage 3 with an amount of 100 triggers neither check and
        /// passes, and both null passes too.
        /// </summary>
        public bool CheckBonus(Customer customer)
        {
            bool res = true;
            if (customer.BonusPercentage is null || customer.BonusPercentage == 0)
                res &= customer.BonusSum is null || customer.BonusSum.Value.Amount == 0;

            if (customer.BonusSum is null || customer.BonusSum.Value.Amount == 0)
                res &= customer.BonusPercentage is null || customer.BonusPercentage == 0;


            if (customer.BonusPercentagePreviousYear is null || customer.BonusPercentagePreviousYear == 0)
                res &= customer.BonusSumPreviousYear is null || customer.BonusSumPreviousYear.Value.Amount == 0;

            if (customer.BonusSumPreviousYear is null || customer.BonusSumPreviousYear.Value.Amount == 0)
                res &= customer.BonusPercentagePreviousYear is null || customer.BonusPercentagePreviousYear == 0;


            if (customer.BonusPercentageBeforeLast is null || customer.BonusPercentageBeforeLast == 0)
                res &= customer.BonusSumBeforeLastYear is null || customer.BonusSumBeforeLastYear.Value.Amount == 0;

            if (customer.BonusSumBeforeLastYear is null || customer.BonusSumBeforeLastYear.Value.Amount == 0)
                res &= customer.BonusPercentageBeforeLast is null || customer.BonusPercentageBeforeLast == 0;

            return res;
        }

        public async Task<string> GetCurrentCollectionOrderMail(CancellationToken cancellationToken = default)
        {
            var table = await MainConnection.GetTable<CollectionOrderMail>(null, false, true, cancellationToken); ;
            // The row that comes last in the table as returned wins. An empty table falls back to
            // the fixed address.
            var last = table.LastOrDefault();
            return last != null ? last.Mail : "VGRP_ABHOLUNG@company.example";
        }

        /// <summary>
        /// Gets all <see cref="Customer"/>s, groups them by the corresponding <see cref="CustomerGroup"/>s and
        /// creates a nested <see cref="ObservableCollection{T}"/>
        /// </summary>
        /// <param name="user"></param>
        /// <param name="includeCustomers">If true, the resulting <see cref="ObservableCollection{T}"/> will result in a nested tree item structure containing the customers, otherwise only customer groups are added.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<ObservableCollection<ConditionWrapper<ICustomerTreeMember>>> GetCustomerOrderedByGroup(User user = null, bool includeCustomers = false, CancellationToken cancellationToken = default)
        {
            // Built with no command, so this load raises no progress events.
            CustomerAddressView dbView = new CustomerAddressView(null);
            var customers = await dbView.FetchViewData(SynchronousMainConnection, MainConnection, cancellationToken);
            // Only the id prefix filter applies here; delete flags and sync states are not checked
            // in this method.
            customers = FilterCustomerIds(customers);

            ObservableCollection<ConditionWrapper<ICustomerTreeMember>> res = new ObservableCollection<ConditionWrapper<ICustomerTreeMember>>();
            var allGroups = await GetAllCustomerGroups(cancellationToken);
            // Groups keep the first-seen order of GroupId. Customers with a null GroupId form one
            // group, and a null or unknown GroupId gets the fallback title.
            var grouped = customers.GroupBy(item => item.GroupId);

            foreach (var group in grouped)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return res;
                }

                var localGroup = allGroups.FirstOrDefault(item => item.Id == group.Key);
                var title = localGroup != null ? localGroup.Name : "Keiner Gruppe zugeordnet";

                // With customers, res is a flat list in which each header is followed by its
                // entries. Each entry is also linked into header.Children for tree display.
                if (includeCustomers)
                {
                    ConditionHeader<ICustomerTreeMember> header = new ConditionHeader<ICustomerTreeMember>(title, group.Key, localGroup);
                    res.Add(header);

                    foreach (var customer in group)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Logger.Info("cancelled");
                            return res;
                        }

                        ConditionEntry<ICustomerTreeMember> entry = new ConditionEntry<ICustomerTreeMember>(customer.Name, customer.Id, customer, header);
                        header.Children ??= new List<ConditionWrapper<ICustomerTreeMember>>();
                        header.Children.Add(entry);
                        res.Add(entry);
                    }
                }
                else
                {
                    // Without customers, each group becomes one entry with no parent, carrying the
                    // group object.
                    ConditionEntry<ICustomerTreeMember> customerGroup = new ConditionEntry<ICustomerTreeMember>(title, group.Key, localGroup, null);
                    res.Add(customerGroup);
                }
            }

            // Only the group-only list is sorted by ParsedId; the flat header and entry list keeps
            // grouping order.
            if (!includeCustomers)
                res = res.OrderBy(item => item.ParsedId).ToObservableCollection();

            return res;
        }

        public async Task<ObservableCollection<StatisticWrapper<ICustomerTreeMember>>> GetCustomerOrderedByGroupForStatistics(User user = null, bool includeCustomers = false, CancellationToken cancellationToken = default)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // With a user, only that user's district is loaded; without one, every district. Both
            // skip customers whose IsDeleted is not None.
            Expression<Func<Customer, bool>> expr;
            if (user != null) 
                expr = customer => customer.DistrictId == user.DistrictId && customer.IsDeleted == CustomerDeleteFlag.None;
            else 
                expr = customer => customer.IsDeleted == CustomerDeleteFlag.None;
            
            var customers = await MainConnection.GetTable<Customer>(expr, false, true, cancellationToken);
            watch.Log();

            watch.Restart();
            ObservableCollection<StatisticWrapper<ICustomerTreeMember>> res = new ObservableCollection<StatisticWrapper<ICustomerTreeMember>>();
            var allGroups = await GetAllCustomerGroups(cancellationToken);
            var grouped = customers.GroupBy(item => item.GroupId);
            // All addresses are loaded once and matched in memory. Only customers placed under a
            // header get an Address.
            var allAddresses = await MainConnection.GetTable<Address>(null, false, true, cancellationToken);
            

            // The all-customers header comes first in res and collects each group header or group
            // entry as a child. It does so only if its Children list is already non-null, because
            // the adds use ?. and nothing in this method creates that list.
            StatisticHeader<ICustomerTreeMember> allHeader = new StatisticHeader<ICustomerTreeMember>("Alle Kunden", null, null);
            res.Add(allHeader);
            foreach (var group in grouped)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return res;
                }

                var localGroup = allGroups.FirstOrDefault(item => item.Id == group.Key);
                var title = localGroup != null ? localGroup.Name : "Keiner Gruppe zugeordnet";

                if (includeCustomers)
                {
                    StatisticHeader<ICustomerTreeMember> header = new StatisticHeader<ICustomerTreeMember>(title, group.Key, localGroup, allHeader);
                    res.Add(header);

                    foreach (var customer in group)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Logger.Info("cancelled");
                            return res;
                        }
                        
                        customer.Address = allAddresses.FirstOrDefault(item => item.Id == customer.AddressId);

                        StatisticEntry<ICustomerTreeMember> entry = new StatisticEntry<ICustomerTreeMember>(customer.Name, customer.Id, customer, header);
                        header.Children ??= new List<StatisticWrapper<ICustomerTreeMember>>();
                        header.Children.Add(entry);
                        res.Add(entry);
                    }
                    allHeader?.Children?.Add(header);
                }
                else
                {
                    StatisticEntry<ICustomerTreeMember> customerGroup = new StatisticEntry<ICustomerTreeMember>(title, group.Key, localGroup, allHeader);
                    res.Add(customerGroup);
                    allHeader?.Children?.Add(customerGroup);
                }
            }

            watch.Log();

            watch.Restart();
            // As in GetCustomerOrderedByGroup, sorting applies only when customers are not
            // included.
            if (!includeCustomers)
                res = res.OrderBy(item => item.ParsedId).ToObservableCollection();
            watch.Log();
            watch.Restart();
            return res;
        }
        
        /// <summary>
        /// Returns all districts from the database
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<District>> GetDistricts(CancellationToken cancellationToken = default)
        {
            return await MainConnection.GetTable<District>(null, false, true, cancellationToken);
        }

        #endregion Methods

        #region IDs

        /// <summary>
        /// Returns the padded and quoted ids of all found customers together with their district ids for further usage within an sql/ sqlite-query.
        /// </summary>
        /// <param name="districtId"></param>
        /// <param name="includeMoved"></param>
        /// <param name="considerSalesManagerMode"></param>
        /// <returns>Returns a list of quoted customer ids and their district ids, or null if no district has been given.</returns>
        public Task<List<Tuple<string, string>>> GetCustomerIdsAndDistricts(string districtId, bool includeMoved = false, bool considerSalesManagerMode = false, CancellationToken cancellationToken = default)
        {
            // Runs the synchronous SQLite work on the thread pool.
            return Task.Run(() =>
            {
                // After this early return the district check below always passes, so where starts
                // with the district clause.
                if(string.IsNullOrWhiteSpace(districtId))
                {
                    return null;
                }

                var ids = new List<Tuple<string, string>>();
                
                var tblMapping = SynchronousMainConnection.GetMapping(typeof(Customer));
                // The table name comes from the sqlite-net mapping of Customer, so the query
                // follows whatever table name that mapping gives.
                var query = "SELECT Id, DistrictId FROM " + tblMapping.TableName;

                string where = string.Empty;
                // Single quotes are doubled for the SQL literal: a district A'B becomes 'A''B'.
                if (!string.IsNullOrWhiteSpace(districtId))
                {
                    where = $"DistrictId='{districtId.Replace("'", "''")}'";
                }

                // Excluding moved customers appends IsDeleted != the Moved value, joined to the
                // district clause by CombineWithAnd.
                if (!includeMoved)
                {
                    where = where.CombineWithAnd($"{nameof(Customer.IsDeleted)}!={(int)CustomerDeleteFlag.Moved}");
                }

                // For an admin or sales manager while sales-manager mode is not active, the whole
                // clause is replaced. Every customer with a district is returned, and the moved
                // filter is dropped as well.
                if (considerSalesManagerMode && !_userService.IsSalesManagerModeActive && (_userService.CurrentUserIsAdmin || _userService.CurrentUser.IsSalesManager))
                {
                    where = "DistrictId is not null";
                }

                if (!string.IsNullOrWhiteSpace(where))
                {
                    query += " WHERE " + where;
                }

                // Prepares a raw statement on the synchronous connection's handle. Each Row step
                // reads one customer, and Finalize releases the statement once stepping stops.
                var statement = SQLite3.Prepare2(((SQLiteConnection)SynchronousMainConnection).Handle, query);
                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                    // Ids are left-padded with zeros to ten characters and wrapped in double
                    // quotes, so 123 becomes "0000000123". The district is returned as stored.
                    var customerId = SQLite3.ColumnText16(statement, 0).PadLeft(10, '0');
                    customerId = $"\"{customerId}\"";

                    var district = SQLite3.ColumnText16(statement, 1);
                    ids.Add(new Tuple<string, string>(customerId, district));
                }
                SQLite3.Finalize(statement);

                return ids;
            });
        }

        /// <summary>
        /// Returns the quoted ids of all found customers for further usage within an sql/ sqlite-query.
        /// </summary>
        /// <param name="districtId"></param>
        /// <param name="includeMoved"></param>
        /// <param name="considerSalesManagerMode"></param>
        /// <returns>Returns a list of quoted customer ids, or null if no district has been given.</returns>
        public Task<List<string>> GetCustomerIds(string districtId, bool includeMoved = false, bool considerSalesManagerMode = false, CancellationToken cancellationToken = default)
        {
            // Works like GetCustomerIdsAndDistricts, but selects only the Id column.
            return Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(districtId))
                {
                    return null;
                }

                var ids = new List<string>();

                var tblMapping = SynchronousMainConnection.GetMapping(typeof(Customer));
                var query = "SELECT Id FROM " + tblMapping.TableName;

                string where = string.Empty;
                if (!string.IsNullOrWhiteSpace(districtId))
                {
                    where = $"DistrictId='{districtId.Replace("'", "''")}'";
                }

                if (!includeMoved)
                {
                    where = where.CombineWithAnd($"{nameof(Customer.IsDeleted)}!={(int)CustomerDeleteFlag.Moved}");
                }

                if (considerSalesManagerMode && !_userService.IsSalesManagerModeActive && (_userService.CurrentUserIsAdmin || _userService.CurrentUser.IsSalesManager))
                {
                    where = "DistrictId is not null";
                }

                if (!string.IsNullOrWhiteSpace(where))
                {
                    query += " WHERE " + where;
                }

                var statement = SQLite3.Prepare2(((SQLiteConnection)SynchronousMainConnection).Handle, query);
                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                    // Ids are quoted but not padded here: 123 becomes "123".
                    ids.Add($"\"{SQLite3.ColumnText16(statement, 0)}\"");
                }
                SQLite3.Finalize(statement);

                return ids;
            }, cancellationToken);
        }

        /// <summary>
        /// Creates a comma-seperated-string of all found quoted customer ids for further usage within an sql/ sqlite-query.
        /// </summary>
        /// <param name="districtId"></param>
        /// <param name="includeMoved"></param>
        /// <param name="considerSalesManagerMode"></param>
        /// <returns>Returns a comma-seperated-string of found customer ids. Ex.: "123","456","789"</returns>
        public async Task<string> GetCommaSeparatedCustomerIds(string districtId, bool includeMoved = false, bool considerSalesManagerMode = false)
        {
            // districtId must be non-blank; otherwise GetCustomerIds returns null and string.Join
            // throws ArgumentNullException. Ids "1" and "2" join to "1","2", keeping their quotes.
            var ids = await GetCustomerIds(districtId, includeMoved, considerSalesManagerMode);
            return string.Join(",", ids);
        }

        /// <summary>
        /// Creates a padded comma-seperated-string of the address ids of all customers for further usage within an sql/ sqlite-query.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns a comma-seperated-string of found addresses ids. Ex.: "0000000123","0000000456"</returns>
        public Task<string> GetCommaSeparatedAddressIds(CancellationToken cancellationToken = default)
        {
            // Reads the AddressId of every customer, with no district or delete filtering.
            return Task.Run(() =>
            {
                var ids = new List<string>();

                var tblMapping = SynchronousMainConnection.GetMapping(typeof(Customer));
                var query = "SELECT AddressId FROM " + tblMapping.TableName;

                var statement = SQLite3.Prepare2(((SQLiteConnection)SynchronousMainConnection).Handle, query);
                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                    // Padded to ten digits and quoted like the customer ids, so 45 becomes
                    // "0000000045".
                    var customerId = SQLite3.ColumnText16(statement, 0).PadLeft(10, '0');
                    customerId = $"\"{customerId}\"";
                    ids.Add(customerId);
                }
                SQLite3.Finalize(statement);

                return string.Join(",", ids);
            }, cancellationToken);
        }

        /// <summary>
        /// Deletes every address row referenced by any customer by inlining the id list from
        /// GetCommaSeparatedAddressIds into an IN clause. The customer rows themselves stay.
        /// </summary>
        public async Task DeleteCustomerAddresses()
        {
            var addressIds = await GetCommaSeparatedAddressIds();
            await Task.Run(() =>
            {
                var tblMapping = SynchronousMainConnection.GetMapping(typeof(Address));
                var query = "DELETE FROM " + tblMapping.TableName + " WHERE Id in (" + addressIds + ")";
                var statement = SQLite3.Prepare2(((SQLiteConnection)SynchronousMainConnection).Handle, query);
                // A DELETE returns no rows, so the first Step runs the delete and ends the loop;
                // the empty body only drains the statement.
                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                }
                SQLite3.Finalize(statement);
            });
        }

        /// <summary>
        /// Inserts a new customer graph with InsertWithChildrenAsync in the same Location, Address,
        /// Customer order as InsertCustomer, copying each child's Id into its parent. Unlike
        /// InsertCustomer, it leaves SyncStatus as given and writes no extended info. Returns the
        /// same instance it was given.
        /// </summary>
        public async Task<Customer> AddCustomer(Customer customer)
        {
            CreatePlaceholderMail(customer);
            await MainConnection.InsertWithChildrenAsync(customer.Address.Location);
            customer.Address.LocationId = customer.Address.Location.Id;
            await MainConnection.InsertWithChildrenAsync(customer.Address);
            customer.AddressId = customer.Address.Id;
            await MainConnection.InsertWithChildrenAsync(customer);

            return customer;
        }

        /// <summary>
        /// Fills an empty address e-mail with a placeholder chosen by the value of an INFOPFLICHT
        /// attribute. A null Address or Attributes is logged and skipped, and an existing e-mail is
        /// never replaced. Values other than "04" and "05" leave the e-mail empty. If several such
        /// attributes match, the last one in the list wins, because the empty check runs once
        /// before the loop.
        /// </summary>
        private void CreatePlaceholderMail(Customer customer)
        {
            if (customer.Address == null)
            {
                Logger.Log("Customer=" + customer.Id + ". Address == null");
                return;
            }
            if (customer.Attributes == null)
            {
                Logger.Log("Customer=" + customer.Id + ". Attributes == null");
                return;
            }

            if (string.IsNullOrEmpty(customer.Address.EMail))
            {
                //find the right email adress
                foreach (var attribute in customer.Attributes)
                {
                    if (attribute.AttributeNameId == (int)AttributeNames.INFOPFLICHT)
                    {
                        switch (attribute.Value)
                        {
                            case "04":
                                // create placeholder e-mail address
                                customer.Address.EMail = "NLnichterwuenscht@shop.example";
                                break;
                            case "05":
                                // create placeholder e-mail address
                                customer.Address.EMail = "keineEmailadresse@shop.example";
                                break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}

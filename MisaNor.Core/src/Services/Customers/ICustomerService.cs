/*
 * Declares the customer contract: deleting, recanting, loading, inserting and updating customers,
 * along with their partner-role assignments, text allocations, attributes and addresses. It also
 * lists customers, groups, districts, bonus values and extended infos, compares and validates
 * customer changes, and builds group-ordered trees of ConditionWrapper or StatisticWrapper. A
 * settable CurrentCustomer and the CustomerLoaded event sit on the same service. CompareCustomers,
 * ValidateChanges and CheckBonus are synchronous, and the rest return tasks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Core.Wrapper.Statistics;

namespace MisaNor.Core.Services.Customers
{

    public interface ICustomerService
    {
        /// <summary>
        /// The bool? return has three outcomes, true, false and null, so callers must handle null
        /// apart from false.
        /// </summary>
        Task<bool?> DeleteCustomer(Customer customer, string reason);
        Task DeleteCompleteCustomer(Customer customer);
        Task<bool> RecantCustomer(Customer customer);
        /// <summary>
        /// These three deletes take a customer id string rather than a Customer, so they need only
        /// the key.
        /// </summary>
        Task DeleteCustomerPartnerroleAssignments(string customerId);
        Task DeleteCustomerTextAllocations(string customerId);
        Task DeleteCustomerAttributes(string customerId);
        Task<Customer> GetCustomerById(string id);
        event SynchronizationEventHandler CustomerLoaded;
        Task<string> CreateTmpCustomerId();
        /// <summary>
        /// The property has both a getter and a setter, so any consumer holding the service can
        /// change which customer is current.
        /// </summary>
        Customer CurrentCustomer { get; set; }
        Task<CustomerPartnerroleAssortment> GetCustomerAssortmentByCustomerId(string customerId);

        /// <summary>
        /// The method is marked obsolete, and its message warns against it on performance grounds.
        /// With no arguments it passes includeDeleted false, filterCustomerIds true, user and
        /// district null, withAllChildren true and withTourAllocations false.
        /// </summary>
        [Obsolete("Diese Methode ist ein wahres performance-fressendes Monster und sollte niemals verwendet werden! Dafür Datenbank-Views anlegen oder erweitern!")]
        Task<List<Customer>> GetAllCustomers(bool includeDeleted = false, bool filterCustomerIds = true,
            User user = null, string district = null, bool withAllChildren = true, bool withTourAllocations = false, CancellationToken cancellationToken = default);

        Task<List<Customer>> GetCustomersInDatabaseView(
            CancellationToken cancellationToken = default);
        Task<List<Customer>> GetCustomersForManagementView(
            CancellationToken cancellationToken = default);
        Task ShowAllCustomersWithoutTour(CancellationToken cancellationToken = default);
        Task ShowAllCustomerWithoutStatusAttribute(CancellationToken cancellationToken = default);
        Task<IEnumerable<Customer>> GetAllCustomersContainingKey(string key);
        Task UpdateCustomer(Customer customer, bool isPending = false);
        Task InsertCustomer(Customer customer);
        Task<List<CustomerAttributeValue>> GetAllCustomerAttributeValues(CancellationToken cancellationToken = default);

        Task<CustomerAttributeValue> GetCustomerAttributeValueForAttribute(CustomerAttribute attribute,
            List<CustomerAttributeValue> allValues = null);

        bool CompareCustomers(Customer c1, Customer c2);
        /// <summary>
        /// caseSensitive defaults to false, and the method returns a list of strings rather than a
        /// bool.
        /// </summary>
        List<string> ValidateChanges(Customer newCustomer, Customer oldCustomer, bool caseSensitive = false);

        /// <summary>
        /// T must derive from CustomerReason and have a parameterless constructor, but the result
        /// is typed List&lt;CustomerReason&gt;, so callers must cast items back to T if they need
        /// the subtype.
        /// </summary>
        Task<List<CustomerReason>> GetAllCustomerReasons<T>(
            CancellationToken cancellationToken = default) where T : CustomerReason, new();

        Task<List<CustomerTextAllocation>> GetCustomerTextAllocationsForCustomer(string customerId,
            CancellationToken cancellationToken = default);

        Task<Customer> AddCustomer(Customer customer);

        Task<List<CustomerGroup>> GetAllCustomerGroups(
            CancellationToken cancellationToken = default);

        Task<List<CustomerAttributeName>> GetAllAttributeNames(
            CancellationToken cancellationToken = default);

        Task AddCustomerAssortment(string customerId, string assignedCustomerId,
            CustomerPartnerrole partnerrole);


        bool CheckBonus(Customer customer);



        /// <summary>
        /// The optional filter is an Expression rather than a delegate, so a LINQ provider can
        /// translate it. The filter defaults to null.
        /// </summary>
        Task<List<ExtendedCustomerInfo>> GetAllExtendedCustomerInfos(
            Expression<Func<ExtendedCustomerInfo, bool>> func = null, CancellationToken cancellationToken = default);

        Task<List<CustomerBonus>> GetCustomerBonusValues(CancellationToken cancellationToken = default);
        Task<string> GetCurrentCollectionOrderMail(CancellationToken cancellationToken = default);

        Task<ObservableCollection<ConditionWrapper<ICustomerTreeMember>>> GetCustomerOrderedByGroup(User user = null,
            bool includeCustomers = false, CancellationToken cancellationToken = default);

        Task<ObservableCollection<StatisticWrapper<ICustomerTreeMember>>> GetCustomerOrderedByGroupForStatistics(User user = null,
            bool includeCustomers = false, CancellationToken cancellationToken = default);
        Task<List<District>> GetDistricts(CancellationToken cancellationToken = default);

        /// <summary>
        /// The three id queries share districtId, includeMoved and considerSalesManagerMode. The
        /// tuple variant pairs each id with a second string, and the comma-separated variant takes
        /// no cancellation token.
        /// </summary>
        Task<List<Tuple<string, string>>> GetCustomerIdsAndDistricts(string districtId,
            bool includeMoved = false, bool considerSalesManagerMode = false, CancellationToken cancellationToken = default);

        Task<List<string>> GetCustomerIds(string districtId, bool includeMoved = false,
            bool considerSalesManagerMode = false, CancellationToken cancellationToken = default);

        Task<string> GetCommaSeparatedCustomerIds(string districtId, bool includeMoved = false,
            bool considerSalesManagerMode = false);

        Task<string> GetCommaSeparatedAddressIds(
            CancellationToken cancellationToken = default);

        Task DeleteCustomerAddresses();
    }
}

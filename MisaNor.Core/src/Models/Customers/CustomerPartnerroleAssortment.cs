/*
 * Resolves which customer fills each partner role. A role found in the optional dictionary yields
 * its mapped customer, and any other role falls back to the main customer. The role properties all
 * route through CustomerWithRole.
 */
using System.Collections.Generic;

namespace MisaNor.Core.Models.Customers
{
    public class CustomerPartnerroleAssortment
    {
        private readonly Customer _mainCustomer;
        /// <summary>
        /// Holds only the roles whose customer differs from the main one; null means every role
        /// resolves to the main customer.
        /// </summary>
        private readonly IDictionary<CustomerPartnerrole, Customer> _differingAssignments;

        public CustomerPartnerroleAssortment(Customer mainCustomer, IDictionary<CustomerPartnerrole, Customer> differingAssignments = null)
        {
            _mainCustomer = mainCustomer;
            _differingAssignments = differingAssignments;
        }

        public CustomerPartnerroleAssortment(CustomerPartnerroleAssortment copy)
        {
            _mainCustomer = new Customer(copy.MainCustomer);
            // The main customer is copied, but the dictionary and the customers in it are shared
            // with the source.
            _differingAssignments = copy._differingAssignments; 
        }

        /// <summary>
        /// Example: with only Consignee mapped to customer X, Consignee returns X, while Purchaser
        /// returns the main customer.
        /// </summary>
        public Customer CustomerWithRole(CustomerPartnerrole role)
        {
            if (_differingAssignments != null && _differingAssignments.ContainsKey(role))
            {
                return _differingAssignments[role];
            }
            return _mainCustomer;
        }

        public Customer MainCustomer => _mainCustomer;
        public Customer Purchaser => CustomerWithRole(CustomerPartnerrole.Purchaser);
        public Customer Consignee => CustomerWithRole(CustomerPartnerrole.Consignee);
        public Customer InvoiceRecipient => CustomerWithRole(CustomerPartnerrole.InvoiceRecipient);
        public Customer Regulator => CustomerWithRole(CustomerPartnerrole.Regulator);
    }
}

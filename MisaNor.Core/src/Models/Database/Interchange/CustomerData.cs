/*
 * Bundles the customer lists that travel together in one data exchange: customers, customer
 * groups, customer attributes and partner role assignments. The constructor starts all four empty,
 * so callers can add items without creating the lists first.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.Models.Database.Interchange
{
    public class CustomerData
    {
        public List<Customer> Customers { get; set; }
        public List<CustomerGroup> CustomerGroups { get; set; }
        public List<CustomerAttribute> CustomerAttributes { get; set; }
        public List<CustomerPartnerroleAssignment> CustomerPartnerroleAssignments { get; set; }

        public CustomerData()
        {
            Customers = new List<Customer>();
            CustomerGroups = new List<CustomerGroup>();
            CustomerAttributes = new List<CustomerAttribute>();
            CustomerPartnerroleAssignments = new List<CustomerPartnerroleAssignment>();
        }
    }
}

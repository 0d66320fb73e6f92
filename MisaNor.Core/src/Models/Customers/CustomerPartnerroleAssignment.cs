/*
 * Assigns another customer to a customer in a given partner role. The row is stored in
 * customer_partnerroles, and its fields are mapped to IDoc fields by attributes.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.RestWrapper.Orders;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_partnerroles")]
    public class CustomerPartnerroleAssignment
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        /// <summary>
        /// Role and CustomerId together form the unique index "assignment", so a customer holds
        /// each role at most once. The IdocConverter attributes map PARVW codes such as AG and WE
        /// to roles, with Unknown as the entry without a code.
        /// </summary>
        [Unique(Name = "assignment", Order = 1)]
        [IdocConverter("AG", CustomerPartnerrole.Purchaser)]
        [IdocConverter("WE", CustomerPartnerrole.Consignee)]
        [IdocConverter("RE", CustomerPartnerrole.InvoiceRecipient)]
        [IdocConverter("RG", CustomerPartnerrole.Regulator)]
        [IdocConverter("ZM", CustomerPartnerrole.Appropriate)]
        [IdocConverter(CustomerPartnerrole.Unknown)]
        [IdocProperty("PARVW")]
        public CustomerPartnerrole Role { get; set; }

        [ForeignKey(typeof(Customer)), Unique(Name = "assignment", Order = 2)]
        public string CustomerId { get; set; }

        /// <summary>
        /// Tied to KUNN2, and to PARTN when the wrapper is OrderRestWrapper or
        /// OrderContactPersonWrapper.
        /// </summary>
        [ForeignKey(typeof(Customer))]
        [IdocProperty("KUNN2")]
        [IdocProperty("PARTN", WrapperType = typeof(OrderRestWrapper))]
        [IdocProperty("PARTN", WrapperType = typeof(OrderContactPersonWrapper))]
        public string AssignedCustomerId { get; set; }
    }
}

using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews.Customers
{
    /// <summary>
    /// Builds one Customer per customer id from the joined rows, with one attribute per row and
    /// that attribute's value description attached.
    /// </summary>
    public class CustomerAttributesView : BaseView<Customer>
    {
        /// <summary>
        /// Inner joins, so a customer with no attribute, or an attribute with no matching value for
        /// the same attribute name, yields no row and is not returned. The aliases are in the
        /// column order ResolveStmt reads, 0 to 6.
        /// </summary>
        protected override string Sql { get => "SELECT customers.Id as \"customers.Id\", customer_attributes.Id as \"customer_attributes.Id\", customer_attributes.Value as \"customer_attributes.Value\", customer_attributes.AttributeNameId as \"customer_attributes.AttributeNameId\", customer_attributevalues.Id as \"customer_attributevalues.Id\", customer_attributevalues.Value as \"customer_attributevalues.Value\", customer_attributevalues.Description as \"customer_attributevalues.Description\" FROM customers, customer_attributes, customer_attributevalues WHERE customer_attributes.CustomerId=customers.Id AND customer_attributes.Value=customer_attributevalues.Value AND customer_attributes.AttributeNameId=customer_attributevalues.AttributeNameId"; }
        /// <summary>
        /// Order matches the objects ResolveStmt returns: customer, attribute, attribute value.
        /// </summary>
        protected override List<Type> Types { get => new List<Type> { typeof(Customer), typeof(CustomerAttribute), typeof(CustomerAttributeValue) }; }
        /// <summary>
        /// Used to keep track of all customers. Used to create new customer links.
        /// </summary>
        public IDictionary<string, Customer> Persist = new Dictionary<string, Customer>();

        /// <summary>
        /// Constructor. The parameter method is executed when .FetchViewData() is called
        /// </summary>
        /// <param name="itemLoadedCommand">Command executed when FetchViewData is called</param>
        public CustomerAttributesView(ICommand itemLoadedCommand = null) : base(itemLoadedCommand) { }

        /// <summary>
        /// Gets the view data.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public override async Task<List<Customer>> FetchViewData(SQLiteConnectionWithLock connection, SQLiteAsyncConnection asyncConnection = null, CancellationToken cancellationToken = default)
        {
            var stopWatch = Stopwatch.StartNew();

            // Ensure the view exists
            await EnsureExists(connection);

            // Get the records
            await connection.GetViewContent(Types, GetType(), ResolveStmt, cancellationToken: cancellationToken);

            // Load the customers
            var customers = Persist.Select(keyValue => keyValue.Value).ToList();

            // Log the duration
            stopWatch.Stop();
            // The timing covers creating the view, reading every row and building the list.
            stopWatch.Log(null, nameof(FetchViewData));
            return customers;
        }

        public override List<object> ResolveStmt(sqlite3_stmt stmt)
        {
            // Get the primary model
            var customer = (Customer)null;
            // Column 0 is the join key. A customer with three attributes arrives as three rows
            // that all resolve to the same Customer through Persist.
            var customerId = stmt.ColumnText16(0);

            // Attempt to retrieve the customer
            if (!Persist.TryGetValue(customerId, out customer))
                customer = new Customer { Id = customerId };

            // Do we need to add attributes
            if (customer.Attributes == null)
                customer.Attributes = new List<CustomerAttribute>();

            // Create the attribute
            var attribute = new CustomerAttribute
            {
                Id = stmt.ColumnInt(1),
                Value = stmt.ColumnText16(2),
                AttributeNameId = stmt.ColumnInt(3),
            };

            // Create the attributevalues
            var attributeValue = new CustomerAttributeValue
            {
                Id = stmt.ColumnText16(4),
                Value = stmt.ColumnText16(5),
                Description = stmt.ColumnText16(6)
            };

            // Add the attribute value to the Attribute
            attribute.AttributeValue = attributeValue;

            // Add the attribute
            customer.Attributes.Add(attribute);

            // Add the customer to the persist object. A workaround to add distinct do not remove
            Persist[customerId] = customer;

            // Returns the merged customer, so the same instance is handed back for each of its
            // rows.
            return new List<object> { customer, attribute, attributeValue };
        }
    }

    /// <summary>
    /// Sets each customer's group from the view rows. A customer is kept only if at least one of
    /// its rows has a non-blank group id.
    /// </summary>
    public class CustomerGroupView : BaseView<Customer>
    {
        /// <summary>
        /// Order matches the objects ResolveStmt returns: customer, then group or null.
        /// </summary>
        protected override List<Type> Types { get => new List<Type> { typeof(Customer), typeof(CustomerGroup) }; }
        /// <summary>
        /// Used to keep track of all customers. Used to create new customer links.
        /// </summary>
        public IDictionary<string, Customer> Persist = new Dictionary<string, Customer>();

        /// <summary>
        /// Constructor. The parameter method is executed when .FetchViewData() is called
        /// </summary>
        /// <param name="itemLoadedCommand">Command executed when FetchViewData is called</param>
        public CustomerGroupView(ICommand itemLoadedCommand = null) : base(itemLoadedCommand) { }

        /// <summary>
        /// Gets the view data.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public override async Task<List<Customer>> FetchViewData(SQLiteConnectionWithLock connection, SQLiteAsyncConnection asyncConnection = null, CancellationToken cancellationToken = default)
        {
            var stopWatch = Stopwatch.StartNew();

            // Ensure the view exists
            await EnsureExists(connection);

            // Get the records
            await connection.GetViewContent(Types, GetType(), ResolveStmt, cancellationToken: cancellationToken);

            // Load the customers
            var customers = Persist.Select(keyValue => keyValue.Value).ToList();

            // Log the duration
            stopWatch.Stop();
            // Persist is not cleared here, so fetching again with the same instance also returns
            // the customers already collected.
            stopWatch.Log(null, nameof(FetchViewData));
            return customers;
        }

        public override List<object> ResolveStmt(sqlite3_stmt stmt)
        {
            // Get the primary model
            var customer = (Customer)null;
            // Rows are merged per customer id. If a customer has several grouped rows, the last
            // one read sets the group.
            var customerId = stmt.ColumnText16(0);

            // Attempt to retrieve the customer
            if (!Persist.TryGetValue(customerId, out customer))
                customer = new Customer { Id = customerId };

            // Get the group id
            var groupId = stmt.ColumnText16(1);

            // Do not continue if group id is empty
            if (string.IsNullOrWhiteSpace(groupId))
                return new List<object> { customer, null };

            // Create the group
            var group = new CustomerGroup
            {
                Id = groupId,
                Name = stmt.ColumnText16(2),
            };

            // Add the group to the customer
            customer.Group = group;
            // GroupId is kept in step with Group so both name the same group.
            customer.GroupId = group.Id;

            // Add the customer to the persist object. A workaround to add distinct do not remove
            Persist[customerId] = customer;

            // Only grouped rows reach Persist. A blank group id returns earlier, before this, so a
            // customer whose rows are all blank is left out of FetchViewData's result.
            return new List<object> { customer, group };
        }
    }
}

/*
 * Attaches a shipping condition to customers held in the Persist dictionary.
 * CustomerManagementDbView replaces that dictionary with its own, so both views work on the same
 * Customer objects. FetchViewData lets ViewMethods.GetViewContent drive ResolveStmt and then
 * returns every value in Persist, including customers that this query never touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Extensions;
using SQLite;
using SQLitePCL;
using MisaNor.Core.DatabaseViews;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews.Customers
{
    public class CustomerShippingView : BaseView<Customer>
    {
        /// <summary>
        /// Types.
        /// </summary>
        protected override List<Type> Types => new List<Type>
        {
            typeof(Customer),
            typeof(ShippingCondition)
        };

        /// <summary>
        /// Cache for already loaded entities.
        /// </summary>
        public IDictionary<string, Customer> Persist = new Dictionary<string, Customer>();
        
        /// <summary>
        /// c'tor.
        /// </summary>
        /// <param name="itemLoadedCommand"></param>
        public CustomerShippingView(
            ICommand itemLoadedCommand = null)
            : base(itemLoadedCommand)
        { }
        
        /// <summary>
        /// Fetch data for the customer management.
        /// </summary>
        /// <param name="asyncConnection"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task<List<Customer>> FetchViewData(
            SQLiteConnectionWithLock connection,
            Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection asyncConnection = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var stopwatch = Stopwatch.StartNew();
            
            await EnsureExists(connection);

            await ViewMethods.GetViewContent(
                connection,
                Types,
                this.GetType(),
                ResolveStmt,
                cancellationToken: cancellationToken);

            // Persist is a public field used without a null check, so if it has been set to null,
            // Select throws ArgumentNullException.
            var customers = Persist.Select(keyValue => keyValue.Value).ToList();
            
            stopwatch.Stop();
            
            stopwatch.Log(null, nameof(FetchViewData));

            return customers;
        }

        /// <summary>
        /// Resolve stmt to fill persistence container
        /// </summary>
        /// <returns></returns>
        public override List<object> ResolveStmt(sqlite3_stmt stmt)
        {
            //customer, if already exists, reuse

            Customer customer = null;

            string customerId = SQLite3.ColumnText16(stmt, 0);

            // An existing Customer is reused so the shipping data lands on the object another view
            // already loaded; otherwise a customer carrying only the id is created.
            if (!Persist.TryGetValue(customerId, out customer))
            {
                customer = new Customer
                {
                    // Id
                    Id = customerId
                };
            }

            string shippingConditionId = SQLite3.ColumnText16(stmt, 1);

            // With a blank or whitespace condition id, the customer is returned without being
            // stored. A customer not yet in Persist, such as id K1 with an empty condition, is
            // therefore left out of the result, and an existing customer keeps any condition it
            // already had.
            if (string.IsNullOrWhiteSpace(shippingConditionId))
            {
                return new List<object> { customer, null };
            }

            var shippingCondition = new ShippingCondition
            {
                // ShippingConditionId
                Id = shippingConditionId,
                // Description
                Description = SQLite3.ColumnText16(stmt, 2)
            };

            customer.ShippingCondition = shippingCondition;
            customer.ShippingConditionId = shippingCondition.Id;

            // This adds a newly created customer, or stores the same object again for an existing
            // one. A later row with the same id overwrites the condition, so the last row wins.
            Persist[customerId] = customer;

            // The order matches Types: customer first, then shipping condition.
            return new List<object> { customer, shippingCondition };
        }
    }
}

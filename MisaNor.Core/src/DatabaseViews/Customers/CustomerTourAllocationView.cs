/*
 * Builds Customer objects with their tour allocations and tours from a view that joins customers,
 * allocations and tours. FetchViewData makes sure the view exists, then runs it through
 * ViewMethods.GetViewContent, handing over Types and ResolveStmt as the row handler. ResolveStmt
 * turns one result row into a TourAllocation and a Tour, attaches them to the Customer with that
 * id in the shared Persist dictionary, and returns the three objects. The final list is read from
 * Persist, so a customer appears once however many rows it has.
 */
using MisaNor.Core.DatabaseViews;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Tours;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews.Customers
{
    public class CustomerTourAllocationView : BaseView<Customer>
    {
        protected override List<Type> Types
        {
            get
            {
                var types = new List<Type>
                {
                    typeof(Customer),
                    typeof(TourAllocation),
                    typeof(Models.Tours.Tour)
                };

                return types;
            }
        }

        /// <summary>
        /// Holds customers by id across ResolveStmt calls, so rows for one customer merge into one
        /// object; FetchViewData builds its result from it.
        /// </summary>
        public IDictionary<string, Customer> Persist = new Dictionary<string, Customer>();

        public CustomerTourAllocationView(ICommand itemLoadedCommand = null) : base(itemLoadedCommand)
        {
        }

        public override async Task<List<Customer>> FetchViewData(SQLiteConnectionWithLock connection, Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection asyncConnection = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var stopwatch = Stopwatch.StartNew();

            await EnsureExists(connection);

            await ViewMethods.GetViewContent(connection, Types, GetType(), ResolveStmt, cancellationToken: cancellationToken);

            // Read only after the query has been awaited. For example, two rows for customer "A"
            // with tours 1 and 2 give one Customer holding two allocations.
            var result = Persist.Select(p => p.Value).ToList();

            stopwatch.Stop();

            stopwatch.Log(null, nameof(FetchViewData));

            return result;
        }

        public override List<object> ResolveStmt(sqlite3_stmt stmt)
        {
            Customer customer = null;

            // Column 0 is the merge key. Columns 1–3 fill the allocation and columns 4–7 fill its
            // tour.
            var customerId = SQLite3.ColumnText16(stmt, 0);

            if (!Persist.TryGetValue(customerId, out customer))
            {
                customer = new Customer
                {
                    Id = customerId
                };
            }

            // A new customer, or one already in Persist whose list is still null, gets an empty
            // list before the append.
            if (customer.TourAllocation == null)
            {
                customer.TourAllocation = new List<TourAllocation>();
            }

            var tourAllocation = new TourAllocation
            {
                Id = SQLite3.ColumnInt(stmt, 1),
                CustomerId = SQLite3.ColumnText16(stmt, 2),
                TourId = SQLite3.ColumnInt(stmt, 3)
            };

            var tour = new Models.Tours.Tour
            {
                Id = SQLite3.ColumnInt(stmt, 4),
                Description = SQLite3.ColumnText16(stmt, 5),
                TourIdentifier = SQLite3.ColumnText16(stmt, 6),
                DistrictId = SQLite3.ColumnText16(stmt, 7)
            };

            tourAllocation.Tour = tour;

            customer.TourAllocation.Add(tourAllocation);

            // Adds a new customer; for one already present, this stores the same object again.
            Persist[customerId] = customer;

            // The objects come back in the same order as Types: customer, allocation, tour.
            return new List<object>
            {
                customer,
                tourAllocation,
                tour
            };
        }
    }
}

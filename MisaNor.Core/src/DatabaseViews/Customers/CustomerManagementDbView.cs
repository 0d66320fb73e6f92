/*
 * Loads customers for the management view, together with their district, billing address and
 * location, into a dictionary keyed by customer id. Four further views then add their data to the
 * same Customer objects. FetchViewData passes ResolveStmt to ViewMethods.GetViewContent, and
 * ResolveStmt is the only place here that fills _persist. The dictionary is then handed by
 * reference to the four sub-views, which run one after another. The method returns whatever the
 * dictionary holds at the end.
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
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews.Customers
{
    public class CustomerManagementDbView : BaseView<Customer>
    {
        /// <summary>
        /// A new list is built on every access, and its order (Customer, District, Address,
        /// Location) is the order of the objects that ResolveStmt returns.
        /// </summary>
        protected override List<Type> Types => new List<Type>
        {
            typeof(Customer),
            typeof(District),
            typeof(Address),
            typeof(Location)
        };

        /// <summary>
        /// Cache for already loaded entities.
        /// </summary>
        private readonly IDictionary<string, Customer> _persist = new Dictionary<string, Customer>();

        public CustomerManagementDbView(
            ICommand itemLoadedCommand = null)
            : base(itemLoadedCommand)
        { }
        
        /// <summary>
        /// The result is read only from _persist, which is never cleared, so a second call on the
        /// same instance keeps customers from the first call and replaces only those whose id
        /// appears again.
        /// </summary>
        public override async Task<List<Customer>> FetchViewData(
            SQLiteConnectionWithLock connection,
            Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection asyncConnection = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var stopwatch = Stopwatch.StartNew();

            await EnsureExists(connection);

            // ResolveStmt goes in as a delegate and writes each resolved customer into _persist
            // before any sub-view runs.
            await ViewMethods.GetViewContent(
                connection,
                Types,
                this.GetType(),
                ResolveStmt,
                cancellationToken: cancellationToken);


            //delivery view

            var tourAllocationView = new CustomerTourAllocationView()
            {
                Persist = _persist
            };

            //customer attributes view

            var attributesView = new CustomerAttributesView()
            {
                Persist = _persist
            };

            //bonus group view

            var groupView = new CustomerGroupView()
            {
                Persist = _persist
            };

            //shipping view

            var shippingView = new CustomerShippingView()
            {
                Persist = _persist
            };

            // This query runs first so each sub-view finds the customers already in the shared
            // dictionary; CustomerShippingView, for example, creates a bare customer holding only
            // the id when no entry exists. Each call is awaited before the next, so only one view
            // writes the dictionary at a time.
            await tourAllocationView.FetchViewData(connection, asyncConnection, cancellationToken);

            await attributesView.FetchViewData(connection, asyncConnection, cancellationToken);

            await groupView.FetchViewData(connection, asyncConnection, cancellationToken);

            await shippingView.FetchViewData(connection, asyncConnection, cancellationToken);

            // Dictionary enumeration order is not guaranteed, so callers should not rely on the
            // order of the customers.
            var customers = _persist?.Select(item => item.Value).ToList();

            stopwatch.Log(null, nameof(FetchViewData));

            return customers;
        }

        /// <summary>
        /// Columns are read by fixed index, so the indices must follow the view's column order;
        /// index 2 is not read, and phone and email sit at 21 and 22, before the address id. SQLite
        /// gives 0 for NULL in ColumnInt and ColumnDouble, so the nullable decimals become 0 rather
        /// than null, and a NaN or out-of-range double throws OverflowException in the decimal
        /// cast. Flags are true only for exactly 1.
        /// </summary>
        public override List<object> ResolveStmt(sqlite3_stmt stmt)
        {
            //customer

            var customer = new Customer
            {
                // Sync Status
                SyncStatus = (SynchronizationStatus)SQLite3.ColumnInt(stmt, 0),
                // Id
                Id = SQLite3.ColumnText16(stmt, 1),
                // MatchCode
                MatchCode = SQLite3.ColumnText16(stmt, 3),
                // BonusTurnover
                BonusTurnoverValue = (decimal?)SQLite3.ColumnDouble(stmt, 4),
                // BonusTurnoverPreviousYear
                PreviousYearBonusTurnoverValue = (decimal?)SQLite3.ColumnDouble(stmt, 5),
                // BonusTurnoverBeforeLast
                BeforeLastBonusTurnoverValue = (decimal?)SQLite3.ColumnDouble(stmt, 6),
                // Turnover
                TurnoverValue = (decimal?)SQLite3.ColumnDouble(stmt, 7),
                // TurnoverPreviousYear
                PreviousYearTurnoverValue = (decimal?)SQLite3.ColumnDouble(stmt, 8),
                // TurnoverBeforeLast
                BeforeLastTurnoverValue = (decimal?)SQLite3.ColumnDouble(stmt, 9),
                // BonusSum
                BonusSumValue = (decimal?)SQLite3.ColumnDouble(stmt, 10),
                // BonusSumPreviousYear
                BonusSumPreviousYearValue = (decimal?)SQLite3.ColumnDouble(stmt, 11),
                // BonusSumPrevBeforeLast
                BonusSumBeforeLastYearValue = (decimal?)SQLite3.ColumnDouble(stmt, 12),
                // BonusPercentage
                BonusPercentage = SQLite3.ColumnDouble(stmt, 13),
                // BonusPercentagePreviousYear
                BonusPercentagePreviousYear = SQLite3.ColumnDouble(stmt, 14),
                // BonusPercentageBeforeLast
                BonusPercentageBeforeLast = SQLite3.ColumnDouble(stmt, 15),
                // HideInManagementView
                HideInManagementView = SQLite3.ColumnInt(stmt, 16) == 1,
                // IsDeleted
                IsDeleted = (CustomerDeleteFlag)SQLite3.ColumnInt(stmt, 17),
                // BonusGroup
                BonusGroup = SQLite3.ColumnText16(stmt, 18)
            };

            //district

            var district = new District
            {
                // District.Id
                Id = SQLite3.ColumnText16(stmt, 19),
                // District.Name
                Name = SQLite3.ColumnText16(stmt, 20)
            };

            // Both the id and the object are set here, and the same is done for location and
            // address, so either can be used later.
            customer.DistrictId = district.Id;
            customer.District = district;

            //billing address

            var billingAddress = new Address
            {
                Id = SQLite3.ColumnInt(stmt, 23),
                Name1 = SQLite3.ColumnText16(stmt, 24),
                Name2 = SQLite3.ColumnText16(stmt, 25),
                Name3 = SQLite3.ColumnText16(stmt, 26),
                Name4 = SQLite3.ColumnText16(stmt, 27),
                Phone = SQLite3.ColumnText16(stmt, 21),
                EMail = SQLite3.ColumnText16(stmt, 22)
            };

            // Latitude and longitude are raw doubles, so a NULL position reads as 0, 0.
            var location = new Location
            {
                Id = SQLite3.ColumnInt(stmt, 28),
                Street = SQLite3.ColumnText16(stmt, 29),
                Number = SQLite3.ColumnText16(stmt, 30),
                PostalCode = SQLite3.ColumnText16(stmt, 31),
                City = SQLite3.ColumnText16(stmt, 32),
                Latitude = SQLite3.ColumnDouble(stmt, 33),
                Longitude = SQLite3.ColumnDouble(stmt, 34),
                LocationCalculated = SQLite3.ColumnInt(stmt, 35) == 1
            };

            billingAddress.Location = location;
            billingAddress.LocationId = location.Id;

            customer.AddressId = billingAddress.Id;
            customer.Address = billingAddress;

            // A later row with the same customer id replaces this entry, so the last row wins, and
            // this is the object the sub-views later extend.
            _persist[customer.Id] = customer;

            // Items follow the order of Types.
            return new List<object> { customer, district, billingAddress, location };
        }
    }
}

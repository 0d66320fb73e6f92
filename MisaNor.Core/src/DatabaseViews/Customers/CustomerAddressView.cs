/*
 * Loads each customer together with its address names and customer group from SQLite, using the
 * shared view helpers. FetchViewData first awaits EnsureExists, then takes a row count over the
 * three listed types and passes that count to GetViewContent as maxSteps. GetViewContent receives
 * ResolveStmt as the per-row mapper. FetchViewData keeps only the first object of each resolved
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews.Customers
{
    public class CustomerAddressView : BaseView<Customer>
    {
        /// <summary>
        /// A new list is built on every get, and the same list is passed both to the count helper
        /// and to the content helper.
        /// </summary>
        protected override List<Type> Types
        {
            get
            {
                List<Type> tp = new List<Type>();
                tp.Add(typeof(Customer));
                tp.Add(typeof(Address));
                tp.Add(typeof(CustomerGroup));
                return tp;
            }
        }

        public override async Task<List<Customer>> FetchViewData(SQLiteConnectionWithLock connection, SQLiteAsyncConnection asyncConnection = null, CancellationToken cancellationToken = default)
        {
            await EnsureExists(connection);
            int resultCount = await ViewMethods.GetViewContentCount(connection, Types);
            var results = await ViewMethods.GetViewContent(connection, Types,GetType(),ResolveStmt,ItemLoadedCommand,maxSteps: resultCount, message:"Kunden werden geladen",cancellationToken:cancellationToken);
            // Index 0 is the Customer because ResolveStmt puts it first; `as` gives null if that
            // slot holds something else.
            return results.Select(item => item[0] as Customer).ToList();
        }

        public override List<object> ResolveStmt(SQLitePCL.sqlite3_stmt stmt)
        {
            // Column 0 holds the sync status, and columns 1 to 6 hold customer fields;
            // HideInManagementView is true only when column 5 equals exactly 1.
            Customer customer = new Customer()
            {
                Id = SQLite3.ColumnText16(stmt, 1),
                MatchCode = SQLite3.ColumnText16(stmt,2),
                OrderLockId = SQLite3.ColumnText16(stmt,3),
                DistrictId = SQLite3.ColumnText16(stmt,4),
                HideInManagementView = SQLite3.ColumnInt(stmt, 5) == 1,
                IsDeleted = (CustomerDeleteFlag)SQLite3.ColumnInt(stmt,6),
                SyncStatus = (Models.Synchronization.SynchronizationStatus)SQLite3.ColumnInt(stmt,0)
            };
            
            // Columns 7 to 11 fill the salutation and the four name lines. The address Id is not
            // read from the row.
            Address address = new Address()
            {
                Salutation = SQLite3.ColumnText16(stmt,7),
                Name1 = SQLite3.ColumnText16(stmt, 8),
                Name2 = SQLite3.ColumnText16(stmt,9),
                Name3 = SQLite3.ColumnText16(stmt,10),
                Name4 = SQLite3.ColumnText16(stmt,11)
            };

            // The name of column 12 decides the order in which columns 12 and 13 are passed to the
            // CustomerGroup constructor.
            var columnName = SQLite3.ColumnName16(stmt, 12);
            
            // If the name contains "customer_groups.Id", the constructor gets (col 12, col 13);
            // any other name swaps this to (col 13, col 12).
            CustomerGroup group = columnName.Contains("customer_groups.Id") ? new CustomerGroup(
                 SQLite3.ColumnText16(stmt, 12), 
                 SQLite3.ColumnText16(stmt, 13))
                : new CustomerGroup(
                    SQLite3.ColumnText16(stmt, 13), 
                    SQLite3.ColumnText16(stmt, 12));
            
            customer.Address = address;
            customer.AddressId = address.Id;
            customer.Group = group;
            customer.GroupId = group.Id;

            // The customer must stay first because FetchViewData reads item[0].
            return new List<object>()
            {
                customer,address,group
            };
        }

        public CustomerAddressView(ICommand itemLoadedCommand = null) : base(itemLoadedCommand)
        {
        }
    }
}

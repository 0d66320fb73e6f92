/*
 * Loads customer contact reports from a SQLite view and turns each row into a report linked to its
 * order, address and location. FetchViewData makes sure the view exists, counts its rows for
 * progress, then hands ResolveStmt to ViewMethods.GetViewContent, which calls it once per row.
 * ResolveStmt reads columns by position and drops rows that fail the optional user or customer
 * filter. Only the first object of each row, the report, is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using SQLitePCL;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews.Reports
{
    public class CustomerContactReportView : BaseView<CustomerContactReport>
    {
        /// <summary>
        /// When set, rows whose UserId differs from this user's DistrictId are dropped in
        /// ResolveStmt; null keeps every row.
        /// </summary>
        private readonly User _user;
        /// <summary>
        /// When set, rows whose CustomerId differs from this customer's Id are dropped; null keeps
        /// every row.
        /// </summary>
        private readonly Customer _customer;

        /// <summary>
        /// INNER JOINs leave out reports without a matching order, address or location, and OrderId
        /// may match either the order's SubmissionNumber or its Id. ResolveStmt reads the selected
        /// columns by position: 0–7 report, 8–10 order, 11–14 address, 15–18 location, so both must
        /// change together.
        /// </summary>
        protected override string Sql => "SELECT cr.Id, cr.CustomerId, cr.OrderId, cr.UserId, cr.Annotation, cr.RouteAnnotation, cr.Notes, cr.Date, " +
                                         "o.OrderType, o.TotalPriceValue, o.SyncStatus, " +
                                         "a.Salutation, a.Name1, a.Name2, a.EMail, " +
                                         "l.Street, l.Number, l.PostalCode, l.City " +
                                         "FROM customercontact_reports cr " +
                                         "INNER JOIN orders o ON cr.OrderId=o.SubmissionNumber OR cr.OrderId=o.Id " +
                                         "INNER JOIN addresses a ON cr.AddressId=a.Id " + 
                                         "INNER JOIN locations l ON a.LocationId=l.Id";
        public CustomerContactReportView(User user = null, Customer customer = null, ICommand itemLoadedCommand = null): base(itemLoadedCommand)
        {
            _user = user;
            _customer = customer;
        }

        /// <summary>
        /// The order of this list sets the view name built by ViewMethods.GetViewName, which both
        /// the count query and the content query use.
        /// </summary>
        protected override List<Type> Types
        {
            get
            {
                var types = new List<Type>();
                types.Add(typeof(CustomerContactReport));
                types.Add(typeof(Order));
                types.Add(typeof(Address));
                types.Add(typeof(Location));
                return types;
            }
        }
        /// <summary>
        /// maxSteps is the total row count before filtering, so progress runs over every row,
        /// including ones ResolveStmt drops; after cancellation the rows read so far are returned.
        /// </summary>
        public override async Task<List<CustomerContactReport>> FetchViewData(
            SQLiteConnectionWithLock connection,
            SQLiteAsyncConnection asyncConnection = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            await this.EnsureExists(connection);
            var maxSteps = await ViewMethods.GetViewContentCount(connection, Types);
            var resultList = await ViewMethods.GetViewContent(connection, Types, GetType(), ResolveStmt, ItemLoadedCommand,
                0, maxSteps, "Kundenkontaktberichte werden geladen", cancellationToken);
            return resultList.Select(item => item[0] as CustomerContactReport).ToList();
        }

        /// <summary>
        /// index is pre-incremented for each field, so every read moves to the next column of the
        /// Sql SELECT list.
        /// </summary>
        public override List<object> ResolveStmt(sqlite3_stmt stmt)
        {
            var index = 0;
            // je Table
            var customerContactReport = new CustomerContactReport
            {
                Id = SQLite3.ColumnInt(stmt, index), // int
                CustomerId = SQLite3.ColumnText16(stmt, ++index),
                OrderId = SQLite3.ColumnText16(stmt, ++index),
                UserId = SQLite3.ColumnText16(stmt, ++index),
                Annotation = SQLite3.ColumnText16(stmt, ++index),
                RouteAnnotation = SQLite3.ColumnText16(stmt, ++index),
                Notes = SQLite3.ColumnText16(stmt, ++index),
                Date = new DateTime(SQLite3.ColumnInt64(stmt, ++index), DateTimeKind.Utc)  // DateTime
            };
            // Filtering happens after reading, in memory; returning null makes GetViewContent skip
            // the row while still reporting progress for it.
            if (_user != null && _user.DistrictId != customerContactReport.UserId) return null;
            if (_customer != null && _customer.Id != customerContactReport.CustomerId) return null;

            // Columns 8–10 fill the order; Description reads column 10 again without advancing
            // index, so it holds the SyncStatus integer as text.
            var order = new Order
            {
                Id = customerContactReport.OrderId,
                OrderType = (OrderType)SQLite3.ColumnInt(stmt, ++index), // enum
                TotalPriceValue = (decimal)SQLite3.ColumnDouble(stmt, ++index), // decimal einzelnes Feld
                SyncStatus = (SynchronizationStatus)SQLite3.ColumnInt(stmt, ++index), // enum
                Description = $"{SQLite3.ColumnInt(stmt, index)}",
            };
            var address = new Address
            {
                Salutation = SQLite3.ColumnText16(stmt, ++index),
                Name1 = SQLite3.ColumnText16(stmt, ++index),
                Name2 = SQLite3.ColumnText16(stmt, ++index),
                EMail = SQLite3.ColumnText16(stmt, ++index)
            };
            var location = new Location
            {
                Street = SQLite3.ColumnText16(stmt, ++index),
                Number = SQLite3.ColumnText16(stmt, ++index),
                PostalCode = SQLite3.ColumnText16(stmt, ++index),
                City = SQLite3.ColumnText16(stmt, ++index)
            };
            // The address is linked to its location here, because the location is read after the
            // address.
            address.Location = location;
            // A blank OrderId leaves the report without an Order reference, while the order object
            // is still returned in the row list.
            if (!string.IsNullOrWhiteSpace(order.Id))
            {
                customerContactReport.Order = order;
            }
            customerContactReport.Address = address;

            // FetchViewData keeps only element 0, so the report must stay first.
            return new List<object> { customerContactReport, order, address, location };
        }
    }
}

/*
 * Loads internal contact reports together with their address and location through a fixed SQL
 * join. An optional user given to the constructor filters rows inside ResolveStmt, which returns
 * null for reports whose UserId differs from that user's DistrictId. FetchViewData awaits
 * EnsureExists, counts over Types, then reads the rows through GetViewContent with ResolveStmt as
 * the row mapper. From each resolved list it keeps the first object, the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews.Reports
{
    public class InternalContactReportView : BaseView<InternalContactReport>
    {
        /// <summary>
        /// When null, every report row is resolved; otherwise its DistrictId is the value compared
        /// with each report's UserId.
        /// </summary>
        private readonly User _user;
        /// <summary>
        /// The column order here must match the sequence of reads in ResolveStmt. Because both
        /// joins are inner, reports with no address or location row are not returned.
        /// </summary>
        protected override string Sql => "SELECT ir.Id, ir.UserId, ir.Annotation, ir.RouteAnnotation, ir.Notes, ir.Date, a.Salutation, a.Name1, a.Name2, a.EMail, l.Street, l.Number, l.PostalCode, l.City FROM internalcontact_reports ir INNER JOIN addresses a ON ir.AddressId=a.Id INNER JOIN locations l ON a.LocationId=l.Id";

        public InternalContactReportView(User user = null,ICommand itemLoadedCommand = null) : base(itemLoadedCommand)
        {
            _user = user;
        }

        protected override List<Type> Types
        {
            get
            {
                List<Type> tp = new List<Type>();
                tp.Add(typeof(InternalContactReport));
                tp.Add(typeof(Address));
                tp.Add(typeof(Location));
                return tp;
            }
        }

        public override async Task<List<InternalContactReport>> FetchViewData(SQLiteConnectionWithLock connection, SQLiteAsyncConnection asyncConnection = null, CancellationToken cancellationToken = default)
        {
            await EnsureExists(connection);

            int resultCount = await ViewMethods.GetViewContentCount(connection, Types);
            
            var results = await ViewMethods.GetViewContent(connection, Types, GetType(), ResolveStmt, ItemLoadedCommand, maxSteps: resultCount, message: "Interne Kontaktberichte werden geladen", cancellationToken:cancellationToken);
            // Index 0 is the report because ResolveStmt puts it first.
            return results.Select(item => item[0] as InternalContactReport).ToList();
        }

        public override List<object> ResolveStmt(SQLitePCL.sqlite3_stmt stmt)
        {
            // i advances by one column per ++i: 0 to 5 fill the report, 6 to 9 the address, and 10
            // to 13 the location.
            int i = 0;
            // Date comes from column 5, read as a 64-bit tick count and marked as UTC.
            InternalContactReport internalContactReport = new InternalContactReport()
            {
                Id = Convert.ToInt32(SQLite3.ColumnInt(stmt, i)),
                UserId = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Annotation = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                RouteAnnotation = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Notes = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Date = new DateTime(SQLite3.ColumnInt64(stmt, ++i), DateTimeKind.Utc)
            };

            // The filter runs before the address columns are read. For example, a report with
            // UserId "3" and a user whose DistrictId is "4" yields null.
            if (_user != null && internalContactReport.UserId != _user.DistrictId) return null;
            
            Address address = new Address()
            {
                Salutation = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Name1 = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Name2 = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                EMail = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
            };

            Location location = new Location()
            {
                Street = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Number = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                PostalCode = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                City = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
            };
            address.Location = location;
            
            // The address, now carrying its location, is linked to the report; all three objects
            // are returned with the report first.
            internalContactReport.Address = address;
            
            return new List<object>
            {
                internalContactReport,
                address,
                location
            };
        }
    }
}

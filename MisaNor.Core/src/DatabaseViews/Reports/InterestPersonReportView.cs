/*
 * Loads interest reports from a fixed SQL join, together with the customer or interested person
 * each report concerns and that party's address and location. A user and a customer can be passed
 * to the constructor; when set, they filter rows inside ResolveStmt, which returns null for any
 * row that does not match. FetchViewData runs the usual steps: await EnsureExists, count over
 * Types, then read through GetViewContent with ResolveStmt as the mapper. From each resolved list
 * it keeps the first object.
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
    public class InterestPersonReportView : BaseView<InterestReport>
    {
        /// <summary>
        /// When null, rows are not filtered by user; otherwise the user's DistrictId is compared
        /// with each report's UserId.
        /// </summary>
        private readonly User _user;
        private readonly Customer _customer;
        /// <summary>
        /// The SELECT order must match the sequence of reads in ResolveStmt. Addresses join on
        /// either the customer's or the person's AddressId, so a report can yield one row for each
        /// matching address.
        /// </summary>
        protected override string Sql => "SELECT ir.Id as \"irId\", ir.InterestedPersonId, ir.UserId, ir.Annotation, ir.RouteAnnotation, ir.Notes, ir.Date, c.Id as \"cId\", c.AddressId, ip.Id as \"ipId\", ip.AddressId, a.Salutation, a.Name1, a.Name2, a.EMail, l.Street, l.Number, l.PostalCode, l.City FROM interest_reports ir INNER JOIN customers c ON ir.CustomerId=c.Id INNER JOIN interested_persons ip ON ir.InterestedPersonId=ip.Id INNER JOIN addresses a ON c.AddressId=a.Id OR ip.AddressId=a.Id INNER JOIN locations l ON a.LocationId=l.Id";

        public InterestPersonReportView(
            User user = null,
            Customer customer = null,
            ICommand itemLoadedCommand = null) : base(itemLoadedCommand)
        {
            _user = user;
            _customer = customer;
        }

        protected override List<Type> Types
        {
            get
            {
                List<Type> tp = new List<Type>();
                tp.Add(typeof(InterestReport));
                tp.Add(typeof(Customer));
                tp.Add(typeof(InterestedPerson));
                tp.Add(typeof(Address));
                tp.Add(typeof(Location));
                return tp;
            }
        }

        public override async Task<List<InterestReport>> FetchViewData(SQLiteConnectionWithLock connection, SQLiteAsyncConnection asyncConnection = null, CancellationToken cancellationToken = default)
        {
            await EnsureExists(connection);
            
            int resultCount = await ViewMethods.GetViewContentCount(connection, Types);
            
            var results = await ViewMethods.GetViewContent(connection, Types, GetType(), ResolveStmt, ItemLoadedCommand, maxSteps: resultCount, message: "Interessentenberichte werden geladen" , cancellationToken:cancellationToken);
            return results.Select(item => item[0] as InterestReport).ToList();
        }

        public override List<object> ResolveStmt(SQLitePCL.sqlite3_stmt stmt)
        {
            // i is the running column index, and each ++i advances by one. The columns are: 0
            // report id, 1 to 6 report fields, 7 to 8 customer, 9 to 10 person, 11 to 14 address,
            // 15 to 18 location.
            int i = 0;
            // Date is rebuilt from column 6, read as a 64-bit tick count and marked as UTC.
            InterestReport interestReport = new InterestReport()
            {
                Id = Convert.ToInt32(SQLite3.ColumnInt(stmt, i)),
                InterestedPersonId = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                UserId = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Annotation = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                RouteAnnotation = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Notes = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                Date = new DateTime(SQLite3.ColumnInt64(stmt, ++i), DateTimeKind.Utc)
            };
            
            // A mismatch returns null before any later column is read. Example: a DistrictId of
            // "5" against a UserId of "7" drops the row.
            if(_user != null && _user.DistrictId != interestReport.UserId) return null;
            
            Customer customer = new Customer()
            {
                Id = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                AddressId = Convert.ToInt32(SQLite3.ColumnInt(stmt, ++i)),
            };
            
            // The customer filter compares Ids only, and it is checked after the user filter.
            if(_customer != null && _customer.Id != customer.Id) return null;
            
            InterestedPerson interestedPerson = new InterestedPerson()
            {
                Id = Convert.ToString(SQLite3.ColumnText16(stmt, ++i)),
                AddressId = Convert.ToInt32(SQLite3.ColumnInt(stmt, ++i))
            };
            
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

            // The customer is attached only when its Id is not blank.
            if (!string.IsNullOrWhiteSpace(customer.Id))
            {
                customer.Address = address;
                interestReport.Customer = customer;
            }

            // The same Address instance is shared by the customer and the person when both have
            // Ids.
            if (!string.IsNullOrWhiteSpace(interestedPerson.Id))
            {
                interestedPerson.Address = address;
                interestReport.InterestedPerson = interestedPerson;
            }

            // Rows with neither party attached resolve to null, just like rows that fail a filter.
            if(interestReport.InterestedPerson == null && interestReport.Customer == null) return null;
            
            // The report must stay first because FetchViewData reads item[0].
            return new List<object>
            {
                interestReport,
                customer, 
                interestedPerson, 
                address,
                location
            };
        }
    }
}

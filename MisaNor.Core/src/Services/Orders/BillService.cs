/*
 * Reads a customer's bills and billed article lines from the SQLite main connection and shapes
 * them for display. GetAllBills checks district read permission through the user service, loads
 * one customer's bills and sorts them newest first; GetAllBillTemplates turns that list into a
 * flat collection of month headers, each followed by its bill entries. GetAllBillShoppingCartItems
 * runs one of two joined queries, by customer or by article, then filters the rows with the same
 * permission check and sorts them by date. Both query helpers read columns by position, so each
 * SELECT list and its reading code must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Orders.Management;
using Prinonor.Common.Sqlite.Services;
using SQLite;
using SQLitePCL;

namespace MisaNor.Core.Services.Orders
{
    /// <summary>
    /// MainConnection and SynchronousMainConnection come from DatabaseAware, which is built on the
    /// injected connection service.
    /// </summary>
    public class BillService : DatabaseAware, IBillService
    {
        #region fields

        /// <summary>
        /// Decides from a district id whether the caller may see data; all three public methods
        /// pass their results through it.
        /// </summary>
        readonly Services.Users.IUserService _userService;

        #endregion

        #region properties

        /// <summary>
        /// Static, so one value is shared by every BillService instance and by any code reading the
        /// property.
        /// </summary>
        public static bool Cancel { set; get; }

        #endregion

        #region constructor

        public BillService(IDatabaseConnectionService connectionService, Services.Users.IUserService userService)
            : base(connectionService)
        {
            _userService = userService;
        }

        #endregion

        #region methods

        #region GetAllBills

        public async Task<List<Bill>> GetAllBills(
            Customer customer,
            User user = null,
            bool onlyMyData = false,
            bool orderByDate = true)
        {
            // customer must not be null, since its DistrictId and Id are read directly. A denied
            // read yields an empty list rather than null.
            if (!_userService.UserCanReadUserData(customer.DistrictId, user, onlyMyData))
                return new List<Bill>();

            var bills =
                await MainConnection.GetTable<Bill>(item => item.CustomerId == customer.Id);

            // Comparing b to a sorts descending: bills dated 2 March and 20 January come out March
            // first.
            if (orderByDate)
                bills.Sort((a, b) => b.DateOfBill.CompareTo(a.DateOfBill));

            return bills;
        }

        #endregion

        #region GetAllBillTemplates

        public async Task<ObservableCollection<BillTemplate>> GetAllBillTemplates(
            Customer customer,
            User user = null,
            bool onlyMyData = false)
        {
            var bills = await GetAllBills(customer, user, onlyMyData);

            var result = new ObservableCollection<BillTemplate>();

            if (bills == null || !bills.Any())
                return result;

            var descriptions =
                await MainConnection.GetTable<OrderTypeDescription>();

            var billDescriptions =
                await MainConnection.GetTable<BillTypeReferences>();

            // Holds the header of the month currently being filled; it is replaced whenever the
            // title changes.
            BillHeader header = null;

            foreach (var bill in bills)
            {
                var title = bill.DateOfBill.ToMonthAndYear();
                // Headers are made per run of equal titles, which gives one header per month only
                // because GetAllBills sorted by date. Bills of 10 March, 2 March and 20 February
                // yield the March header, two entries, the February header and one entry.
                if (header == null || header.Title != title)
                {
                    header = new BillHeader(title);
                    result.Add(header);
                }

                var description = string.Empty;
                // Matches the bill's Type against the reference table's Id; an unknown type gets
                // an empty description instead of null.
                var billTypeDescription = billDescriptions.FirstOrDefault(item => item.Id == bill.Type)?.Description ?? string.Empty;

                result.Add(new BillEntry(bill, header)
                {
                    OrderTypeDescription = description,
                    BillTypeDescription = billTypeDescription
                });
            }

            return result;
        }

        #endregion

        #region GetAllBillSchoppingCartItems

        /// <summary>
        /// Lists billed article lines for one customer or for all customers whose district the user
        /// may read, oldest first; never returns null.
        /// </summary>
        public async Task<ObservableCollection<BillShoppingCartEntry>> GetAllBillShoppingCartItems(
            string articleId,
            string customerId,
            User user = null,
            bool onlyMyData = false)
        {
            // Raises the shared Cancel flag for half a second and lowers it again before any query
            // starts.
            Cancel = true;
            await Task.Delay(500);
            Cancel = false;

            // A null, empty or whitespace customerId selects the article query, which may span all
            // customers.
            var list = !string.IsNullOrWhiteSpace(customerId)
                ? await GetBillsByCustomer(customerId, articleId)
                : await GetBillsByArticle(articleId);

            // As in GetAllBills, only lines of customers whose district the user may read are kept.
            var customers = (await MainConnection.GetTable<Customer>()).ToLookup(customer => customer.Id);
            // The lookup's indexer returns an empty sequence for an unknown customer id, so
            // FirstOrDefault then passes a null district to the permission check.
            list = list.Where(entry => _userService.UserCanReadUserData(
                customers[entry.CustomerId].FirstOrDefault()?.DistrictId, user, onlyMyData)).ToList();

            // Returns before sorting when nothing is left; both returns give a new collection.
            if (!list.Any())
                return list.ToObservableCollection();

            list.Sort((a, b) => a.Date.CompareTo(b.Date));

            return list.ToObservableCollection();
        }

        /// <summary>
        /// Runs synchronously on the caller's thread; the method contains no await.
        /// </summary>
        async Task<List<BillShoppingCartEntry>> GetBillsByCustomer(string customerId, string articleId)
        {
            if (string.IsNullOrWhiteSpace(customerId)) return new List<BillShoppingCartEntry>();

            var result = new List<BillShoppingCartEntry>();

            // Seventeen columns in a fixed order: four from the bill, nine from the article
            // history line, two from the article and two from the address. The LEFT JOINs still
            // return a row for a bill with no history lines, with the line columns NULL.
            var sql = $@"SELECT " +
                      $"bill.DateOfBill, bill.CustomerId, bill.OrderId, bill.DeliveryDate, " +
                      $"ah.ArticleId, ah.BillId, ah.AmountFeeBased, ah.GrossPriceValue, ah.FreeType, ah.ManualPercentalDiscount, ah.PercentalDiscountAbsolute, ah.TotalValue, ah.NetTotalValue, " +
                      $"art.Description, art.Unit, " +
                      $"adr.Name1, adr.Name2 from " +
                      $"bills bill LEFT JOIN article_history ah ON ah.BillId = bill.Id " +
                      $"LEFT JOIN articles art ON art.Id = ah.ArticleId " +
                      $"LEFT JOIN customers cu ON cu.Id = bill.CustomerId " +
                      $"LEFT JOIN addresses adr ON adr.Id = cu.AddressId " +
                      $"WHERE bill.CustomerId = ?";

            if (!string.IsNullOrWhiteSpace(articleId))
            {
                // Added only when an article is given, so the article id takes the second
                // parameter slot.
                sql += " AND ah.ArticleId = ?";
            }

            sqlite3_stmt stmt = null;
            try
            {
                // Prepares on the raw handle of the synchronous connection, bypassing the async
                // wrapper.
                stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql);
                // Parameters are numbered from 1: the customer id fills the first placeholder in
                // the WHERE clause.
                raw.sqlite3_bind_text(stmt, 1, customerId);
                if (!string.IsNullOrWhiteSpace(articleId))
                    raw.sqlite3_bind_text(stmt, 2, articleId);

                // Stops at the first result that is not a row, either the end of the results or an
                // error.
                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    // Starts at column 0; every later read pre-increments, so the reads must
                    // follow the SELECT list exactly.
                    var index = 0;

                    var bill = new Bill
                    {
                        DateOfBill = new DateTime(
                            SQLite3.ColumnInt64(stmt, index), DateTimeKind.Utc),
                        CustomerId = SQLite3.ColumnText16(stmt, ++index),
                        OrderId = SQLite3.ColumnText16(stmt, ++index),
                        DeliveryDate = new DateTime(
                            SQLite3.ColumnInt64(stmt, ++index), DateTimeKind.Utc),
                    };

                    var billHistoryShoppingCartItem = new BillHistoryShoppingCartItem()
                    {
                        ArticleId = SQLite3.ColumnText16(stmt, ++index),
                        BillId = SQLite3.ColumnText16(stmt, ++index),
                        AmountFeeBased = SQLite3.ColumnDouble(stmt, ++index),
                        GrossPriceValue = (decimal)SQLite3.ColumnDouble(stmt, ++index),
                        FreeType = (FreeType)SQLite3.ColumnDouble(stmt, ++index),
                        ManualPercentalDiscount = (decimal?)SQLite3.ColumnDouble(stmt, ++index),
                        PercentalDiscountAbsolute = (decimal?)SQLite3.ColumnDouble(stmt, ++index),
                        TotalValue = (decimal)SQLite3.ColumnDouble(stmt, ++index),
                        NetTotalValue = (decimal)SQLite3.ColumnDouble(stmt, ++index)
                    };

                    var article = new Article
                    {
                        Description = SQLite3.ColumnText16(stmt, ++index),
                        Unit = SQLite3.ColumnText16(stmt, ++index)
                    };

                    var address = new Address
                    {
                        Name1 = SQLite3.ColumnText16(stmt, ++index),
                        Name2 = SQLite3.ColumnText16(stmt, ++index)
                    };

                    // Linking the bill and article to the line lets the entry expose them without
                    // a second query.
                    billHistoryShoppingCartItem.Article = article;
                    billHistoryShoppingCartItem.Bill = bill;

                    // The entry is keyed by the bill date, which the caller sorts on. With Name2
                    // null the name becomes Name1 plus a trailing space.
                    result.Add(
                        new BillShoppingCartEntry(bill.DateOfBill, billHistoryShoppingCartItem)
                        {
                            CustomerId = bill.CustomerId,
                            CustomerName = address.Name1 + " " + address.Name2,
                        });
                }
            }
            catch (Exception exception)
            {
                // The exception is only written to debug output; the caller gets whatever rows
                // were read before the failure.
                Debug.WriteLine(exception.Message);
            }
            finally
            {
                // Releases the prepared statement even when preparing, stepping or a column read
                // throws; stmt stays null if preparing fails.
                if (stmt != null)
                    SQLite3.Finalize(stmt);
            }

            return result;
        }

        /// <summary>
        /// Same columns and reading order as GetBillsByCustomer, without the customer filter.
        /// </summary>
        async Task<List<BillShoppingCartEntry>> GetBillsByArticle(string articleId)
        {
            var result = new List<BillShoppingCartEntry>();

            var sql = $@"SELECT " +
                      $"bill.DateOfBill, bill.CustomerId, bill.OrderId, bill.DeliveryDate, " +
                      $"ah.ArticleId, ah.BillId, ah.AmountFeeBased, ah.GrossPriceValue, ah.FreeType, ah.ManualPercentalDiscount, ah.PercentalDiscountAbsolute, ah.TotalValue, ah.NetTotalValue, " +
                      $"art.Description, art.Unit, " +
                      $"adr.Name1, adr.Name2 from " +
                      $"bills bill LEFT JOIN article_history ah ON ah.BillId = bill.Id " +
                      $"LEFT JOIN articles art ON art.Id = ah.ArticleId " +
                      $"LEFT JOIN customers cu ON cu.Id = bill.CustomerId " +
                      $"LEFT JOIN addresses adr ON adr.Id = cu.AddressId";
            

            // Without an article id this reads every bill line of every customer; the district
            // permission check is left to GetAllBillShoppingCartItems.
            if (!string.IsNullOrWhiteSpace(articleId))
            {
                // Without this clause the query has no placeholder, so nothing is bound below.
                sql += " WHERE ah.ArticleId = ?";
            }

            sqlite3_stmt stmt = null;
            try
            {
                // Like the customer query, this runs synchronously on the raw connection handle.
                stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql);
                if (!string.IsNullOrWhiteSpace(articleId))
                    raw.sqlite3_bind_text(stmt, 1, articleId);

                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    // Column positions match the SELECT list above, starting at 0.
                    var index = 0;

                    var bill = new Bill
                    {
                        DateOfBill = new DateTime(
                            SQLite3.ColumnInt64(stmt, index), DateTimeKind.Utc),
                        CustomerId = SQLite3.ColumnText16(stmt, ++index),
                        OrderId = SQLite3.ColumnText16(stmt, ++index),
                        DeliveryDate = new DateTime(
                            SQLite3.ColumnInt64(stmt, ++index), DateTimeKind.Utc),
                    };

                    // The line's values start at column 4, right after the four bill columns.
                    var billHistoryShoppingCartItem = new BillHistoryShoppingCartItem()
                    {
                        ArticleId = SQLite3.ColumnText16(stmt, ++index),
                        BillId = SQLite3.ColumnText16(stmt, ++index),
                        AmountFeeBased = SQLite3.ColumnDouble(stmt, ++index),
                        GrossPriceValue = (decimal)SQLite3.ColumnDouble(stmt, ++index),
                        FreeType = (FreeType)SQLite3.ColumnDouble(stmt, ++index),
                        ManualPercentalDiscount = (decimal?)SQLite3.ColumnDouble(stmt, ++index),
                        PercentalDiscountAbsolute = (decimal?)SQLite3.ColumnDouble(stmt, ++index),
                        TotalValue = (decimal)SQLite3.ColumnDouble(stmt, ++index),
                        NetTotalValue = (decimal)SQLite3.ColumnDouble(stmt, ++index)
                    };

                    var article = new Article
                    {
                        Description = SQLite3.ColumnText16(stmt, ++index),
                        Unit = SQLite3.ColumnText16(stmt, ++index)
                    };

                    var address = new Address
                    {
                        Name1 = SQLite3.ColumnText16(stmt, ++index),
                        Name2 = SQLite3.ColumnText16(stmt, ++index)
                    };

                    billHistoryShoppingCartItem.Article = article;
                    billHistoryShoppingCartItem.Bill = bill;

                    // As in GetBillsByCustomer, each row becomes one entry dated by its bill, with
                    // the two address names joined by a space.
                    result.Add(
                        new BillShoppingCartEntry(bill.DateOfBill, billHistoryShoppingCartItem)
                        {
                            CustomerId = bill.CustomerId,
                            CustomerName = address.Name1 + " " + address.Name2,
                        });
                }
            }
            catch (Exception exception)
            {
                // On failure only the message is logged; rows read before the exception are still
                // returned.
                Debug.WriteLine(exception.Message);
            }
            finally
            {
                // Always finalizes a prepared statement, whether the loop ended normally or threw.
                if (stmt != null)
                    SQLite3.Finalize(stmt);
            }

            return result;
        }

        #endregion

        #endregion
    }
}

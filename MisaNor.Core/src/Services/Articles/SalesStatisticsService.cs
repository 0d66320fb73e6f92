/*
 * Computes sales figures from the article sales statistic table, using raw SQLite statements built
 * from filter strings. The tree-member filters, the district's customer list and per-year or
 * per-month billing-date ranges are joined into one WHERE text. GetSalesStatisticsForTreeMember
 * hands those texts to StatisticEntryWrapper objects. SendStmt sums NetAmountValue for a filter
 * and caches the sum under that filter text, and SendStmts returns dated values for a customer
 * list; both take the same one-slot semaphore. SaveSelectedValuesAsPending stores a selection that
 * GetSalesStatisticsForPendingValues and GetCustomerProductSubtitle read later; the former clears
 * it after its query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Statistics;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Sqlite;
using SQLite;
using SQLitePCL;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.Services.Articles
{
    /// <summary>
    /// Service state is the shared semaphore and the pending selection, so one instance keeps the
    /// pending selection between the save call and the later detail or subtitle calls.
    /// </summary>
    public class SalesStatisticsService : DatabaseAware , ISalesStatisticsService
    {
        readonly IUserService _userService;
        readonly ICustomerService _customerService;
        /// <summary>
        /// A count of one lets only one SendStmt or SendStmts run at a time; GetAllSalesStatistics
        /// does not take it.
        /// </summary>
        readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by SaveSelectedValuesAsPending, read by GetSalesStatisticsForPendingValues and
        /// GetCustomerProductSubtitle, and reset to null by GetSalesStatisticsForPendingValues once
        /// its query has run.
        /// </summary>
        StatisticWrapper<IProductTreeMember> _pendingProductTreeMember;
        StatisticWrapper<ICustomerTreeMember> _pendingCustomerTreeMember;

        public SalesStatisticsService(IDatabaseConnectionService connectionProvider, IUserService userService, ICustomerService customerService)
                : base(connectionProvider)
        {
            _userService = userService;
            _customerService = customerService;
        }

        /// <summary>
        /// Returns the sum of NetAmountValue for the rows matching where, taken from the persisted
        /// cache when a clean entry exists and otherwise computed and written back; start and end
        /// are only logged and stored with the entry.
        /// </summary>
        public async Task<double> SendStmt(DateTime start, DateTime end, string where = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Logger.Info("cancelled");
                // A cancel while waiting returns 0 instead of throwing, so callers see an empty
                // sum; the semaphore was not taken, so nothing is released here.
                return 0;
            }

            // Every way out after the wait, a cancelled load too, releases the semaphore,
            // otherwise all later callers block forever.
            try
            {
                // The cache key is the filter text itself, so two filters that differ only in
                // spacing or clause order are cached apart.
                var persist = await MainConnection.GetItem<SalesStatisticsPersistence>(item => item.Id == where, false, true, cancellationToken);

                // An entry marked dirty is recomputed even though it exists, and the new result
                // overwrites it through UpdateItem below.
                if (persist != null && !persist.IsDirty)
                {
                    return persist.Result;
                }


                var watch = Stopwatch.StartNew();
                // The blocking SQLite calls run on the thread pool; the token only stops the task
                // from starting, not a query already stepping.
                var res = await Task.Run(() =>
                                    {
                                        double ret = default(double);
                                        try
                                        {
                                            // The table name comes from the ORM mapping of
                                            // ArticleSalesStatistic, so it follows any table
                                            // attribute on that model.
                                            var map = SynchronousMainConnection.GetMapping(typeof(ArticleSalesStatistic), CreateFlags.None);
                                            // The where text is appended without parameters, so it
                                            // must already be valid SQL with its values quoted
                                            // inline, as the Get...Stmt helpers build it.
                                            string stmt = "SELECT SUM(NetAmountValue) AS \"NetAmountValue\" FROM " + map.TableName;
                                            if (!string.IsNullOrWhiteSpace(where))
                                            {
                                                stmt += " where " + where;
                                            }

                                            var preparedStmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, stmt);

                                            // SUM without GROUP BY yields one row; with no
                                            // matching rows the sum is NULL, which ColumnDouble
                                            // reads as 0, so the result is 0 rather than an error.
                                            while (SQLite3.Step(preparedStmt) == SQLite3.Result.Row)
                                            {
                                                ret += SQLite3.ColumnDouble(preparedStmt, 0);
                                            }
                                            SQLite3.Finalize(preparedStmt);
                                        }
                                        catch (Exception e)
                                        {
                                            throw e;
                                        }
                                        return ret;
                                    }
                                , cancellationToken: cancellationToken);
                Logger.Info($"persist from {start} to {end} with res={res}");
                // Writing a new persistence object for this where key stores the fresh sum, so the
                // next call with the same filter returns it from the cache.
                await MainConnection.UpdateItem(new SalesStatisticsPersistence(where, res, start, end));
                watch.Stop();
                watch.Log(where);
                return res;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        // Achtung, diese Methode darf nur mit einem Where-Parameter aufgerufen werden!!!!
        // The values are bound in order to the where's ? parameters.
        public Task<List<ArticleSalesStatistic>> GetAllSalesStatistics (string where, List<string> values = null)
        {
            // Runs a count query and then a row query with the same where text and the same bound
            // values, and maps each row to an ArticleSalesStatistic on the thread pool.
            return Task.Run(() =>
                       {
                           var watch = Stopwatch.StartNew();
                           var allStatisticRecs = new List<ArticleSalesStatistic>();

                           var map = SynchronousMainConnection.GetMapping(typeof(ArticleSalesStatistic), CreateFlags.None);
                           string stmt = "select count(Id) from " + map.TableName;
                           // The empty check comes before any statement is prepared, so a call
                           // without a filter throws before touching the database.
                           if (string.IsNullOrWhiteSpace(where))
                           {
                               throw new Exception("WHERE == null. Dieser Aufruf darf nur mit einer Where-Klausel aufgerufen werden. Sonst gibt es Speicher- und Performance Problem");
                           }
                           stmt += " where " + where;

                           var preparedStmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, stmt);
                           // SQLite parameter indexes start at 1, so values[0] binds to the first
                           // ?; length -1 reads the whole string and the -1 destructor pointer
                           // makes SQLite copy it.
                           for (int i = 0; values != null && i < values.Count; i++) SQLite3.BindText(preparedStmt, i + 1, values[i], -1, new IntPtr(-1));
                           int amountRows = 0;
                           // COUNT returns one row, so amountRows holds the last and only value
                           // read.
                           while (SQLite3.Step(preparedStmt) == SQLite3.Result.Row)
                           {
                               amountRows = SQLite3.ColumnInt(preparedStmt, 0);
                           }

                           SQLite3.Finalize(preparedStmt);


                           // The same values are bound again because this is a new prepared
                           // statement with the same ? placeholders.
                           stmt = "select * from article_sales_statistic where " + where;
                           preparedStmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, stmt);
                           for (int i = 0; values != null && i < values.Count; i++) SQLite3.BindText(preparedStmt, i + 1, values[i], -1, new IntPtr(-1));

                           int recCounter = 0;
                           while (SQLite3.Step(preparedStmt) == SQLite3.Result.Row)
                           {
                               // Columns are read by position from select *, so these indexes
                               // depend on the table's column order; positions 13 and 15 are not
                               // read. BillingDate is stored as UTC ticks.
                               var rec = new ArticleSalesStatistic
                               {
                                   Id = SQLite3.ColumnText16(preparedStmt, 0),
                                   CustomerId = SQLite3.ColumnText16(preparedStmt, 1),
                                   DistrictId = SQLite3.ColumnText16(preparedStmt, 2),
                                   RegionId = SQLite3.ColumnText16(preparedStmt, 3),
                                   CustomerGroupId = SQLite3.ColumnText16(preparedStmt, 4),
                                   BillId = SQLite3.ColumnText16(preparedStmt, 5),
                                   ArticleId = SQLite3.ColumnText16(preparedStmt, 6),
                                   BillingDate = new DateTime(SQLite3.ColumnInt64(preparedStmt, 7), DateTimeKind.Utc),
                                   Number = SQLite3.ColumnText16(preparedStmt, 8),
                                   ProductSectionId = SQLite3.ColumnText16(preparedStmt, 9),
                                   NetAmountValue = (decimal) SQLite3.ColumnDouble(preparedStmt, 10),
                                   AmountValue = (decimal) SQLite3.ColumnDouble(preparedStmt, 11),

                                   ProductGroupIdFromMw = SQLite3.ColumnText16(preparedStmt, 12),
                                   ProductSubGroupIdFromMw = SQLite3.ColumnText16(preparedStmt, 14),
                                   ProductIdFromMw = SQLite3.ColumnText16(preparedStmt, 16),
                                   ProductId = SQLite3.ColumnText16(preparedStmt, 17),
                                   GrossDiscount = (decimal) SQLite3.ColumnDouble(preparedStmt, 18),
                                   GrossReduction = SQLite3.ColumnText16(preparedStmt, 19),
                                   SyncStatus = (Models.Synchronization.SynchronizationStatus) SQLite3.ColumnInt(preparedStmt, 20),
                                   SyncError = SQLite3.ColumnText16(preparedStmt, 21),
                                   DocNum = SQLite3.ColumnText16(preparedStmt, 22)
                               };
                               // Number and GrossReduction are trimmed and null becomes an empty
                               // string, so later code never sees padding or null in these two
                               // fields.
                               rec.Number = rec.Number != null ? rec.Number.Trim() : string.Empty;
                               rec.GrossReduction = rec.GrossReduction != null ? rec.GrossReduction.Trim() : string.Empty;

                               recCounter++;
                               allStatisticRecs.Add(rec);
                           }
                           SQLite3.Finalize(preparedStmt);

                           watch.Stop();
                           watch.Log("Umsatzstatistiken");

                           return allStatisticRecs;
                       }
                    );
        }


        /// <summary>
        /// Returns one NetAmountValue and billing date pair per row, limited to the given customers
        /// when customerIds is not blank; customerIds is inserted as-is into IN (...), so it must
        /// be a ready comma-separated SQL list.
        /// </summary>
        public Task<List<DateValuePair>> SendStmts(string customerIds, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(async () =>
                            {
                                var result = new List<DateValuePair>();
                                try
                                {
                                    // Same single-slot semaphore as SendStmt, so this call waits
                                    // while a sum is being computed and the reverse.
                                    await _semaphoreSlim.WaitAsync(cancellationToken);
                                }
                                catch (OperationCanceledException)
                                {
                                    Logger.Info("cancelled");
                                    // A cancel during the wait yields an empty list instead of an
                                    // exception.
                                    return new List<DateValuePair>();
                                }

                                // Every way out after the wait, a cancelled load too, releases
                                // the semaphore.
                                try
                                {
                                    var map = SynchronousMainConnection.GetMapping(typeof(ArticleSalesStatistic), CreateFlags.None);
                                    string stmt = "select NetAmountValue, BillingDate from " + map.TableName;
                                    if (!string.IsNullOrWhiteSpace(customerIds))
                                    {
                                        stmt += " where CustomerId in (" + customerIds + ")";
                                    }

                                    var preparedStmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, stmt);

                                    while (SQLite3.Step(preparedStmt) == SQLite3.Result.Row)
                                    {
                                        decimal value = (decimal) SQLite3.ColumnDouble(preparedStmt, 0);
                                        // Ticks are read as UTC and converted to local time, so
                                        // callers group the values by local dates.
                                        DateTime date = (new DateTime(SQLite3.ColumnInt64(preparedStmt, 1), DateTimeKind.Utc)).ToLocalTime();

                                        result.Add(new DateValuePair { Date = date, Value = value });
                                    }

                                    SQLite3.Finalize(preparedStmt);
                                }
                                catch (Exception e)
                                {
                                    // Message and stack trace are logged before the exception goes
                                    // back to the awaiting caller; finally still releases the
                                    // semaphore.
                                    Logger.Log(e.Message);
                                    Logger.Log(e.StackTrace);
                                    throw e;
                                }
                                finally
                                {
                                    _semaphoreSlim.Release();
                                }

                                return result;
                            }
                          , cancellationToken);
        }


        /// <summary>
        /// Builds the 17 rows of the statistics view in this order: the yearly sum, the twelve
        /// months, then the four quarters. Each sum or month row gets the filter for the current
        /// statistics year and the two years before it.
        /// </summary>
        public async Task<ObservableCollection<StatisticEntryWrapper>> GetSalesStatisticsForTreeMember(
            CancellationTokenSource tokenSource,
            StatisticWrapper<IProductTreeMember> selectedProduct = null,
            StatisticWrapper<ICustomerTreeMember> selectedCustomer = null,
            string customerId = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Product and customer selections become one filter; the customerId only reaches the
            // product part.
            string whereStmt = GetWhereStmtForTreeMembers(selectedProduct, selectedCustomer, customerId);
            int actYear = await _userService.GetActualYear(ActYearType.Statistics);
            string districtId = _userService.GetCorrectUser(null, false).DistrictId;
            string customerIds = await _customerService.GetCommaSeparatedCustomerIds(districtId, false, true);
            // With no customer ids for the district the rows are still built, but skipCalc tells
            // each wrapper to skip its calculation.
            bool skipCalc = string.IsNullOrWhiteSpace(customerIds);
            // The district's customer list is joined onto every filter, so figures only cover
            // customers of the current user's district.
            string whereCustomerIds = "CustomerId in (" + customerIds + ")";
            whereStmt = whereStmt.CombineWithAnd(whereCustomerIds);


            // Each year filter is a half-open billing-date range, so a year's sum and its months
            // cover the same rows; actYear - 1 and actYear - 2 give the comparison years.
            string sumStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForYear(actYear));
            string sumStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForYear(actYear - 1));
            string sumStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForYear(actYear - 2));

            // Month filters follow the same pattern for months 1 to 12, each for the three years.
            string janStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(1, actYear));
            string janStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(1, actYear - 1));
            string janStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(1, actYear - 2));

            string febStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(2, actYear));
            string febStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(2, actYear - 1));
            string febStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(2, actYear - 2));

            string marStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(3, actYear));
            string marStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(3, actYear - 1));
            string marStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(3, actYear - 2));

            string aprStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(4, actYear));
            string aprStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(4, actYear - 1));
            string aprStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(4, actYear - 2));

            string maiStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(5, actYear));
            string maiStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(5, actYear - 1));
            string maiStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(5, actYear - 2));

            string junStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(6, actYear));
            string junStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(6, actYear - 1));
            string junStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(6, actYear - 2));

            string julStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(7, actYear));
            string julStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(7, actYear - 1));
            string julStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(7, actYear - 2));

            string augStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(8, actYear));
            string augStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(8, actYear - 1));
            string augStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(8, actYear - 2));

            string sepStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(9, actYear));
            string sepStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(9, actYear - 1));
            string sepStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(9, actYear - 2));

            string oktStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(10, actYear));
            string oktStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(10, actYear - 1));
            string oktStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(10, actYear - 2));

            string novStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(11, actYear));
            string novStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(11, actYear - 1));
            string novStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(11, actYear - 2));

            string decStmtThisYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(12, actYear));
            string decStmtLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(12, actYear - 1));
            string decStmtBeforeLastYear = whereStmt.CombineWithAnd(GetWhereStmtForMonth(12, actYear - 2));


            // Quarter rows are built first and without filters, using identifiers 13 to 16 that
            // GetSalesStatisticsForPendingValues maps back to their three months.
            var q1 = CreateWrapper("Q1", actYear, 13, cancellationToken);
            var q2 = CreateWrapper("Q2", actYear, 14, cancellationToken);
            var q3 = CreateWrapper("Q3", actYear, 15, cancellationToken);
            var q4 = CreateWrapper("Q4", actYear, 16, cancellationToken);


            var result = new ObservableCollection<StatisticEntryWrapper>();

            // Identifier -1 marks the yearly sum; its range runs from January 1 to December 31 of
            // actYear, computed as the next January 1 minus one day.
            result.Add(CreateWrapper("Summe", sumStmtThisYear, sumStmtLastYear, sumStmtBeforeLastYear, actYear, -1, null, skipCalc, new DateTime(actYear, 1, 1), new DateTime(actYear+1, 1, 1).AddDays(-1), cancellationToken));
            // Each month row gets its quarter, months 1 to 3 to q1 and so on, and a range ending
            // on the month's last day; for month 2 that is March 1 minus one day, so 28 or 29
            // February.
            result.Add(CreateWrapper("Januar", janStmtThisYear, janStmtLastYear, janStmtBeforeLastYear, actYear, 1, q1, skipCalc, new DateTime(actYear, 1, 1), new DateTime(actYear, 2, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("Februar", febStmtThisYear, febStmtLastYear, febStmtBeforeLastYear, actYear, 2, q1, skipCalc, new DateTime(actYear, 2, 1), new DateTime(actYear, 3, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("März", marStmtThisYear, marStmtLastYear, marStmtBeforeLastYear, actYear, 3, q1, skipCalc, new DateTime(actYear, 3, 1), new DateTime(actYear, 4, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("April", aprStmtThisYear, aprStmtLastYear, aprStmtBeforeLastYear, actYear, 4, q2, skipCalc, new DateTime(actYear, 4, 1), new DateTime(actYear, 5, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("Mai", maiStmtThisYear, maiStmtLastYear, maiStmtBeforeLastYear, actYear, 5, q2, skipCalc, new DateTime(actYear, 5, 1), new DateTime(actYear, 6, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("Juni", junStmtThisYear, junStmtLastYear, junStmtBeforeLastYear, actYear, 6, q2, skipCalc, new DateTime(actYear, 6, 1), new DateTime(actYear, 7, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("Juli", julStmtThisYear, julStmtLastYear, julStmtBeforeLastYear, actYear, 7, q3, skipCalc, new DateTime(actYear, 7, 1), new DateTime(actYear, 8, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("August", augStmtThisYear, augStmtLastYear, augStmtBeforeLastYear, actYear, 8, q3, skipCalc, new DateTime(actYear, 8, 1), new DateTime(actYear, 9, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("September", sepStmtThisYear, sepStmtLastYear, sepStmtBeforeLastYear, actYear, 9, q3, skipCalc, new DateTime(actYear, 9, 1), new DateTime(actYear, 10, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("Oktober", oktStmtThisYear, oktStmtLastYear, oktStmtBeforeLastYear, actYear, 10, q4, skipCalc, new DateTime(actYear, 10, 1), new DateTime(actYear, 11, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("November", novStmtThisYear, novStmtLastYear, novStmtBeforeLastYear, actYear, 11, q4, skipCalc, new DateTime(actYear, 11, 1), new DateTime(actYear, 12, 1).AddDays(-1), cancellationToken));
            result.Add(CreateWrapper("Dezember", decStmtThisYear, decStmtLastYear, decStmtBeforeLastYear, actYear, 12, q4, skipCalc, new DateTime(actYear, 12, 1), new DateTime(actYear+1, 1, 1).AddDays(-1), cancellationToken));
            // The quarter objects are the same instances referenced by the month rows, so anything
            // the months write into their Quartal shows in these rows.
            result.Add(q1);
            result.Add(q2);
            result.Add(q3);
            result.Add(q4);
            return result;
        }


        /// <summary>
        /// Must be called before GetSalesStatisticsForPendingValues and GetCustomerProductSubtitle;
        /// a null argument leaves that part out of the later filter and subtitle.
        /// </summary>
        public void SaveSelectedValuesAsPending(StatisticWrapper<IProductTreeMember> selectedProduct, StatisticWrapper<ICustomerTreeMember> selectedCustomer)
        {
            _pendingCustomerTreeMember = selectedCustomer;
            _pendingProductTreeMember = selectedProduct;
        }


        /// <summary>
        /// With only a product, only a customer or both, it returns that filter or both joined with
        /// AND; with neither it returns an empty string.
        /// </summary>
        string GetWhereStmtForTreeMembers(StatisticWrapper<IProductTreeMember> selectedProduct, StatisticWrapper<ICustomerTreeMember> selectedCustomer, string customerId = null)
        {
            var productTreeMember = selectedProduct;
            var customerTreeMember = selectedCustomer;

            string stmt = string.Empty;

            if (productTreeMember != null && customerTreeMember == null)
            {
                return GetWhereStmtForProductTreeMember(productTreeMember, customerId);
            }
            else if (productTreeMember == null && customerTreeMember != null)
            {
                return GetWhereStmtForCustomerTreeMember(customerTreeMember);
            }
            else if (customerTreeMember != null)
            {
                // Both parts are built and either may be empty when the item matches none of the
                // known types, which the three cases below handle.
                var stmtCustomer = GetWhereStmtForCustomerTreeMember(customerTreeMember);
                var stmtProduct = GetWhereStmtForProductTreeMember(productTreeMember, customerId);

                if (string.IsNullOrWhiteSpace(stmtCustomer) && string.IsNullOrWhiteSpace(stmtProduct))
                {
                    stmt = string.Empty;
                }
                else if (!string.IsNullOrWhiteSpace(stmtCustomer) && !string.IsNullOrWhiteSpace(stmtProduct))
                {
                    // Example: a customer part CustomerId="K1" and a product part ArticleId not
                    // null AND ArticleId="A9" give CustomerId="K1" AND ArticleId not null AND
                    // ArticleId="A9".
                    stmt = stmtCustomer + " AND " + stmtProduct;
                }
                else
                {
                    stmt = !string.IsNullOrWhiteSpace(stmtCustomer) ? stmtCustomer : stmtProduct;
                }
            }

            return stmt;
        }


        /// <summary>
        /// Builds a quarter row: identifier and year only, with no filters and no reference to this
        /// service.
        /// </summary>
        StatisticEntryWrapper CreateWrapper(string timeDescription, int actYear, int identifier, CancellationToken cancellationToken)
        {
            return new StatisticEntryWrapper(cancellationToken)
            {
                ActYear = actYear,
                TimeSpan = timeDescription,
                Identifier = identifier
            };
        }


        /// <summary>
        /// Builds a sum or month row that holds the three year filters, this service, skipCalc and
        /// the date range, plus the quarter row it belongs to.
        /// </summary>
        StatisticEntryWrapper CreateWrapper(string timeDescription, string thisStmt, string lastStmt, string beforeLastStmt, int actYear, int identifier, StatisticEntryWrapper quartal, bool skipCalc, DateTime start, DateTime end, CancellationToken cancellationToken = default(CancellationToken))
        {
            return new StatisticEntryWrapper(thisStmt, lastStmt, beforeLastStmt, this, skipCalc, start, end, cancellationToken)
            {
                ActYear = actYear,
                TimeSpan = timeDescription,
                Identifier = identifier,
                Quartal = quartal
            };
        }


        /// <summary>
        /// Maps the selected product tree item to a column filter, first matching type winning in
        /// this order: section, group, subgroup, product, article. An item of another type leaves
        /// only the optional customer clause.
        /// </summary>
        string GetWhereStmtForProductTreeMember(StatisticWrapper<IProductTreeMember> selectedProduct, string customerId = null)
        {
            if(selectedProduct == null) return string.Empty;
            var productSection = selectedProduct.Item as ProductSection;
            var productGroup = selectedProduct.Item as ProductGroup;
            var productSubGroup = selectedProduct.Item as ProductSubGroup;
            var productItem = selectedProduct.Item as Product;
            var article = selectedProduct.Item as Models.Articles.Article;

            // Example: customerId K1 and a group with Id G7 give CustomerId="K1" AND
            // ProductGroupId not null AND ProductGroupId="G7".
            string stmt = string.IsNullOrWhiteSpace(customerId) ? string.Empty : "CustomerId=" + QuoteValue(customerId);
            if (productSection != null)
            {
                if (!string.IsNullOrWhiteSpace(stmt)) stmt += " AND ";
                // es muss überprüft werden, ob alle umsätze aus der SectionId stammen
                stmt += "ProductSectionId not null AND ProductSectionId=" + QuoteValue(productSection.Id);
            }
            else if (productGroup != null)
            {
                if (!string.IsNullOrWhiteSpace(stmt)) stmt += " AND ";
                // es muss überprüft werden, ob alle umsätze aus der GroupId stammen
                stmt += "ProductGroupId not null AND ProductGroupId=" + QuoteValue(productGroup.Id);
            }
            else if (productSubGroup != null)
            {
                if (!string.IsNullOrWhiteSpace(stmt)) stmt += " AND ";
                // es muss überprüft werden, ob alle umsätze aus der SubGroupId stammen
                stmt += "ProductSubGroupId not null AND ProductSubGroupId=" + QuoteValue(productSubGroup.Id);
            }
            else if (productItem != null)
            {
                if (!string.IsNullOrWhiteSpace(stmt)) stmt += " AND ";
                // es muss überprüft werden, ob alle umsätze aus der ProdukId stammen
                stmt += "ProductId not null AND ProductId=" + QuoteValue(productItem.Id);
            }
            else if (article != null)
            {
                if (!string.IsNullOrWhiteSpace(stmt)) stmt += " AND ";
                // es muss überprüft werden, ob alle umsätze von einem Artikel sind
                stmt += "ArticleId not null AND ArticleId=" + QuoteValue(article.Id);
            }
            return stmt;
        }


        /// <summary>
        /// A customer group is checked before a single customer; an item that is neither gives an
        /// empty filter.
        /// </summary>
        string GetWhereStmtForCustomerTreeMember(StatisticWrapper<ICustomerTreeMember> selectedCustomer)
        {
            if(selectedCustomer == null) return string.Empty;
            var customerGroup = selectedCustomer.Item as CustomerGroup;
            var customer = selectedCustomer.Item as Customer;

            string stmt = string.Empty;
            if (customerGroup != null)
            {
                if (!string.IsNullOrWhiteSpace(stmt)) stmt += " AND ";
                stmt += "CustomerGroupId not null AND CustomerGroupId=" + QuoteValue(customerGroup.Id);
            }
            else if (customer != null)
            {
                stmt += "CustomerId not null AND CustomerId=" + QuoteValue(customer.Id);
            }

            return stmt;
        }


        /// <summary>
        /// Wraps the value in double quotes and doubles any double quote inside; for example ab"c
        /// becomes "ab""c", and null becomes "".
        /// </summary>
        static string QuoteValue(object value)
        {
            string text = value?.ToString() ?? string.Empty;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }


        /// <summary>
        /// Builds an in-memory test for DateValuePair dates that is true from the start of the
        /// month up to, but not including, the start of the next month.
        /// </summary>
        public static Func<DateValuePair, bool> GetTimeExpression(int month, int year)
        {
            // January 1 local time is turned into UTC first and the months are added to that UTC
            // value.
            DateTime startOfYear = new DateTime(year, 1, 1).ToUniversalTime();
            DateTime start = startOfYear.AddMonths(month-1);
            startOfYear = new DateTime(year, 1, 1).ToUniversalTime();
            DateTime end = startOfYear.AddMonths(month);
            return statistic => statistic.Date >= start && statistic.Date < end;
        }

        /// <summary>
        /// January 1 local midnight of the year and of the next year are converted to UTC ticks to
        /// match the stored UTC BillingDate; in a UTC+1 zone the range starts at 23:00 UTC on the
        /// previous December 31.
        /// </summary>
        public string GetWhereStmtForYear(int year)
        {
            var startDateTimeTicks = new DateTime(year, 1, 1).ToUniversalTime().Ticks;
            var endDateTimeTicks = new DateTime(year+1, 1, 1).ToUniversalTime().Ticks;
            return $"BillingDate >= {startDateTimeTicks} AND BillingDate < {endDateTimeTicks}";
        }

        /// <summary>
        /// The month is added in local time before converting to UTC, so each range starts at local
        /// midnight on the 1st; month 12 ends at January 1 of the next year.
        /// </summary>
        public string GetWhereStmtForMonth(int monthDateTime, int year)
        {
            // Example: month 3 starts at March 1 local midnight and ends, excluded, at April 1
            // local midnight, both as UTC ticks.
            var date = new DateTime(year, 1, 1).AddMonths(monthDateTime - 1).ToUniversalTime();
            long startDateTimeTicks = date.Ticks;
            date = new DateTime(year, 1, 1).AddMonths(monthDateTime).ToUniversalTime();
            var endDateTimeTicks = date.Ticks;
            return $"BillingDate >= {startDateTimeTicks} AND BillingDate < {endDateTimeTicks}";
        }


        /// <summary>
        /// Loads the rows behind one cell of the statistics view, using the pending selection, the
        /// district's customers and the period given by identifier, which uses the codes set in
        /// GetSalesStatisticsForTreeMember.
        /// </summary>
        public async Task<List<ArticleSalesStatistic>> GetSalesStatisticsForPendingValues(int identifier)
        {
            // Uses the pending fields, so a selection saved with nulls gives only the district and
            // period filters.
            var artCusWhere = GetWhereStmtForCustomerTreeMember(_pendingCustomerTreeMember);
            artCusWhere = artCusWhere.CombineWithAnd(GetWhereStmtForProductTreeMember(_pendingProductTreeMember));
            // The district's customers are added as in GetSalesStatisticsForTreeMember, so the
            // detail lists the rows that make up the figure.
            string districtId = _userService.GetCorrectUser(null, false).DistrictId;
            // Quotes are stripped from each id because they are bound as parameters rather than
            // written into the SQL.
            List<string> customerIds = (await _customerService.GetCustomerIds(districtId, false, true)).Select(id => id.Trim('"')).ToList();
            // One ? per customer id; these are the only placeholders in the filter, since the
            // other values are written inline, so position i matches customerIds[i] when
            // GetAllSalesStatistics binds them.
            artCusWhere = artCusWhere.CombineWithAnd("CustomerId in (" + string.Join(",", customerIds.Select(id => "?")) + ")");

            int actYear = await _userService.GetActualYear(ActYearType.Statistics);
            // -1 is the year, 1 to 12 a month and 13 to 16 a quarter; any other value throws
            // before a query runs.
            switch (identifier)
            {
                case -1: // Summe
                    artCusWhere = artCusWhere.CombineWithAnd(GetWhereStmtForYear(actYear));
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                    artCusWhere = artCusWhere.CombineWithAnd(GetWhereStmtForMonth(identifier, actYear));
                    break;
                case 13: //Q1
                    // The quarter's three months are joined with OR in brackets, and then onto the
                    // selection filter with AND.
                    artCusWhere = artCusWhere.CombineWithAnd("(" + GetWhereStmtForMonth(1, actYear)
                        .CombineWithOr(GetWhereStmtForMonth(2, actYear))
                        .CombineWithOr(GetWhereStmtForMonth(3, actYear)) + ")");
                    break;
                case 14: //Q2
                    artCusWhere = artCusWhere.CombineWithAnd("(" + GetWhereStmtForMonth(4, actYear)
                        .CombineWithOr(GetWhereStmtForMonth(5, actYear))
                        .CombineWithOr(GetWhereStmtForMonth(6, actYear)) + ")");
                    break;
                case 15: //Q3
                    artCusWhere = artCusWhere.CombineWithAnd("(" + GetWhereStmtForMonth(7, actYear)
                        .CombineWithOr(GetWhereStmtForMonth(8, actYear))
                        .CombineWithOr(GetWhereStmtForMonth(9, actYear)) + ")");
                    break;
                case 16: //Q4
                    artCusWhere = artCusWhere.CombineWithAnd("(" + GetWhereStmtForMonth(10, actYear)
                        .CombineWithOr(GetWhereStmtForMonth(11, actYear))
                        .CombineWithOr(GetWhereStmtForMonth(12, actYear)) + ")");
                    break;
                default:
                    throw new Exception($"Identifier {identifier} ist nicht bekannt");
            }

            // The customer id list doubles as the bind values for the ? placeholders built above.
            var allStats = await GetAllSalesStatistics(artCusWhere, customerIds);
            // Clearing the pending selection here means GetCustomerProductSubtitle returns an
            // empty string if called after this method.
            _pendingCustomerTreeMember = null;
            _pendingProductTreeMember = null;

            // Fill contents for customer and article
            var articles = await MainConnection.GetTable<Models.Articles.Article>(null, false, true);
            // Both whole tables are loaded once and matched in memory, so each row's lookup is a
            // linear search over them.
            var customers = await MainConnection.GetTable<Customer>(null, false, true);

            foreach (var statistic in allStats)
            {
                statistic.Article = articles.FirstOrDefault(item => item.Id == statistic.ArticleId);
                statistic.Customer = customers.FirstOrDefault(item => item.Id == statistic.CustomerId);

                if (statistic.Customer!=null)
                {
                    // The address is loaded per row with a customer, from the database connection,
                    // after the customer object is attached.
                    statistic.Customer.Address = await statistic.Customer.LoadAddress(MainConnection);
                }
            }

            return allStats;
        }


        /// <summary>
        /// Joins the pending customer and product titles with " - ", for example A and B give A -
        /// B; with only one set, its title alone is returned.
        /// </summary>
        public string GetCustomerProductSubtitle()
        {
            string subtitle = string.Empty;
            if (_pendingCustomerTreeMember != null)
            {
                subtitle = _pendingCustomerTreeMember.Title;
            }

            if (_pendingProductTreeMember != null)
            {
                if (!string.IsNullOrWhiteSpace(subtitle))
                {
                    subtitle += " - ";
                }

                subtitle += _pendingProductTreeMember.Title;
            }

            return subtitle;
        }

        /// <summary>
        /// Removing every cached sum makes each later SendStmt call compute its sum again and store
        /// it anew.
        /// </summary>
        public async Task ClearPersistData()
        {
            await MainConnection.DeleteAllAsync<SalesStatisticsPersistence>();
        }
    }
}

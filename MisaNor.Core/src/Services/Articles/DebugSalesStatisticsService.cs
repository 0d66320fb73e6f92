/*
 * Compares expected per-customer sales totals against the article sales statistics stored in the
 * local SQLite database and builds text reports of where they differ. FindDifferences uses the
 * customer service for the district's customer ids, the sales statistics service for the year
 * filter and an independently computed reference total, then reads every matching row through raw
 * SQLite statements. GetCustomerValues fills the shared SalesStatisticsDebug store with one
 * monthly and one yearly aggregate per customer and renders it through ToExcel. That store is
 * cleared before and after each run, so runs must not overlap.
 */
using Prinonor.Common;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.DebugData;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using SQLite;
using SQLitePCL;

namespace MisaNor.Core.Services.Articles
{
    public class DebugSalesStatisticsService : DatabaseAware, IDebugSalesStatisticsService
    {
        #region Fields

        /// <summary>
        /// Collaborators injected through the constructor: customer ids per district, year filters
        /// and reference totals, and the current user.
        /// </summary>
        private readonly ICustomerService _customerService;
        private readonly ISalesStatisticsService _salesStatisticsService;
        private readonly IUserService _userService;

        #endregion

        #region Events

        /// <summary>
        /// Raised after each customer-month aggregate in GetCustomerValues, reporting the running
        /// count against customers times twelve.
        /// </summary>
        public event SynchronizationEventHandler Progress;

        #endregion

        #region Constructors

        /// <summary>
        /// The connection provider goes to DatabaseAware, which supplies SynchronousMainConnection;
        /// the other dependencies are stored first and then checked, so a null one throws before
        /// the instance can be used.
        /// </summary>
        public DebugSalesStatisticsService(IDatabaseConnectionService connectionProvider, ICustomerService customerService, ISalesStatisticsService salesStatisticsService, IUserService userService) : base(connectionProvider)
        {
            _customerService = customerService;
            _salesStatisticsService = salesStatisticsService;
            _userService = userService;

            SimpleContracts.RequiresNotNull(customerService, nameof(customerService));
            SimpleContracts.RequiresNotNull(salesStatisticsService, nameof(salesStatisticsService));
            SimpleContracts.RequiresNotNull(userService, nameof(userService));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Computes the reference total for one year through the sales statistics service,
        /// independent of the caller's list; returns null when no year is given, and int.Parse
        /// throws on a year that isn't an integer.
        /// </summary>
        private async Task<double?> GetRealValue(string year = null, string district = null)
        {
            if (string.IsNullOrWhiteSpace(year))
                return null;

            var customerIds = await _customerService.GetCommaSeparatedCustomerIds(district, false, false);
            var minYear = int.Parse(year);
            // The window covers the calendar year in local time, converted to UTC; for "2023" it
            // runs from local 2023-01-01 00:00:00 to 2023-12-31 23:59:59.
            var from = new DateTime(minYear, 1, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
            var until = new DateTime(minYear + 1, 1, 1, 0, 0, 0, DateTimeKind.Local).AddSeconds(-1).ToUniversalTime();

            var stmtYears = _salesStatisticsService.GetWhereStmtForYear(minYear);

            var districtId = "CustomerId in (" + customerIds + ")";

            var stmt = districtId.CombineWithAnd(stmtYears);

            return await this._salesStatisticsService.SendStmt(from, until, stmt);
        }

        /// <summary>
        /// Runs one aggregate query for a single customer and a half-open BillingDate window [from,
        /// until), comparing stored ticks against the ticks of the given dates, and hands the sum
        /// and row count to SalesStatisticsDebug.
        /// </summary>
        private void GetCustomerValues(string customerId, string districtId, DateTime from, DateTime until)
        {
            // The table name comes from the SQLite mapping of ArticleSalesStatistic rather than
            // being hard-coded.
            var mapping = base.SynchronousMainConnection.GetMapping(typeof(Models.Articles.ArticleSalesStatistic));
            var stmt =
                "select " +
                "Sum(NetAmountValue), " +
                "Count(Id) " +
                "from " + mapping.TableName + " " +
                "where CustomerId==? " +
                "and "+ nameof(Models.Articles.ArticleSalesStatistic.BillingDate) + ">=" + from.Ticks + " " +
                "and "+ nameof(Models.Articles.ArticleSalesStatistic.BillingDate) + "<" + until.Ticks ;

            // The id is bound as text, as it is stored, without the quotes that
            // GetCustomerIdsAndDistricts puts around it, so padded ids like "0000004711" match.
            var result = SQLite3.Prepare2(this.SynchronousMainConnection.Handle, stmt);
            raw.sqlite3_bind_text(result, 1, customerId.Trim('"'));

            // An aggregate without GROUP BY yields exactly one row, so SetData is called once per
            // window, even when no rows match.
            while (SQLite3.Step(result) == SQLite3.Result.Row)
            {
                SalesStatisticsDebug.SetData(customerId, districtId, from, until, SQLite3.ColumnDouble(result, 0), SQLite3.ColumnInt(result, 1));
            }

            // Finalizing releases the prepared statement; it must come after stepping, and
            // skipping it leaks the native handle.
            SQLite3.Finalize(result);
        }

        /// <summary>
        /// Sucht die Differenzen in der Storage
        /// </summary>
        public async Task<List<string>> FindDifferences(List<Tuple<string, double>> data, string year, string district = null)
        {
            var customerIds = await _customerService.GetCustomerIds(district, false,false);
            var customerIdList = customerIds;
            var customerIds1 = await _customerService.GetCommaSeparatedCustomerIds(district, false,false);
            var customerIds2 = customerIds1;

            // Awaited before Task.Run, so the reference total is ready when the totals check needs
            // it.
            var realValue = await this.GetRealValue(year, district);

            return await Task.Run(() =>
            {
                district = string.IsNullOrWhiteSpace(district)
                    ? this._userService.GetCorrectUser().DistrictId
                    : district;

                var result = new List<string>();

                var storageResult = new Dictionary<string,DebugResult>();

                //Die Kundennummern sortieren
                var sorted = data
                    .Where(item => !string.IsNullOrWhiteSpace(item.Item1))
                    .Select(item => "\"" + item.Item1.Replace("\"", "\"\"") + "\"")
                    .OrderBy(item => item)
                    .ToList();

                //Fehlende Kundennummern bestimmen
                var missingCustomers = customerIdList.Where((item) => !sorted.Contains(item)).ToList();

                //Summe aller Werte
                var totalValue = data.Select(item => item.Item2).Sum();
                var joinedCustomerIds = string.Join(",", sorted);
                var districtId = "CustomerId in (" + joinedCustomerIds + ")";

                var mapping = base.SynchronousMainConnection.GetMapping(typeof(Models.Articles.ArticleSalesStatistic));

                var yearStmt = string.Empty;

                if (!string.IsNullOrWhiteSpace(year))
                {
                    var minYear = int.Parse(year);
                    yearStmt = this._salesStatisticsService.GetWhereStmtForYear(minYear);
                }
                
                var stmt = districtId.CombineWithAnd(yearStmt);

                // Selects every row instead of aggregating in SQL, so per-customer sums and the
                // negative and positive tallies can be collected in one pass.
                var command = "SELECT " +
                              "CustomerId, " +
                              "NetAmountValue " +
                              "FROM " + mapping.TableName + " " +
                              "WHERE " + stmt + "";

                var statement = SQLite3.Prepare2(this.SynchronousMainConnection.Handle, command);

                var dbTotalValue = 0.0;
                var notFoundValue = 0.0;
                var customerDiffValue = 0.0;
                var notStoredValue = 0.0;
                var incorrectValue = 0.0;

                // Each row either counts toward notFoundValue or is added to the customer's
                // running DebugResult, rounded to two decimals after every addition. Example: rows
                // 12.4 and -2.1 for one customer give Value 10.3 and Count 2, with notStoredValue
                // 2.1 and incorrectValue 12.4.
                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                    var customerNumber = SQLite3.ColumnText16(statement, 0);
                    var value = SQLite3.ColumnDouble(statement, 1);

                    // customerIds2 is a string, so this is a substring test against the
                    // comma-separated id list, not a lookup in a set.
                    if (!customerIds2.Contains(customerNumber))
                    {
                        if(Math.Abs(value) > double.Epsilon)
                            notFoundValue += value;
                        continue;
                    }

                    // DebugResult is a class, so an existing entry is updated in place; the store
                    // below only matters for a new entry.
                    var debugData = storageResult.ContainsKey(customerNumber)
                        ? storageResult[customerNumber]
                        : new DebugResult();

                    debugData.Value = Math.Round(debugData.Value + value, 2);
                    debugData.Count++;
                    if (value < 0)
                    {
                        notStoredValue = Math.Round(notStoredValue + Math.Abs(value), 2);
                    }
                    else if(value > 0)
                        incorrectValue = Math.Round(incorrectValue +  value, 2);

                    storageResult[customerNumber] = debugData;
                }

                SQLite3.Finalize(statement);

                var diffValue = 0.0;
                var notInDbValue = 0.0;

                // Only a positive net loss from unknown customers is reported; a negative sum is
                // left out.
                if (notFoundValue > 0)
                {
                    result.Add($"Verlust durch nicht gefundene Kunden={notFoundValue}");
                }

                var cust = new List<string>();

                foreach (var inputData in data)
                {
                    //Wenn in der Datenbank nicht gefunden dann sollte der Wert > 0 sein
					if (!customerIds2.Contains(inputData.Item1) && inputData.Item2 > 0)
					{
						cust.Add($"Kunde={inputData.Item1} Wert={inputData.Item2}");
						notInDbValue += inputData.Item2;
					}
                    
                    //Gefunden
                    if (!storageResult.ContainsKey(inputData.Item1))
                    {
						if (inputData.Item2 > 0)
			                result.Add($"Keine Daten vorhanden: Kundennummer={inputData.Item1} Wert={inputData.Item2}");
                        continue;
                    }

                    var debugResult = storageResult[inputData.Item1];
                    dbTotalValue += Math.Round(debugResult.Value, 2);
                    // Expected and stored values are compared after rounding the stored sum to
                    // cents; e.g. expected 100 against stored 98.5 gives Differenz=1.5, which is
                    // added to diffValue.
                    if (Math.Abs(inputData.Item2 - Math.Round(debugResult.Value, 2)) > double.Epsilon)
                    {
                        var calcDiff = Math.Round(inputData.Item2 - debugResult.Value, 2);
                        diffValue += calcDiff;

                        result.Add(
                            $"Kundennummer={inputData.Item1} " +
                            $"Wert(erwartet)={inputData.Item2} " +
                            $"Wert(ist)={debugResult.Value} " +
                            $"Elemente={debugResult.Count} " +
                            $"Differenz={calcDiff}");
                    }
                }

                // diffValue is a net figure, so differences in opposite directions cancel and only
                // a positive net result is reported.
                if (diffValue > 0)
                {
                    result.Add($"Diff durch fehlende Daten: {diffValue}");
                }

                //Totals
                if (Math.Abs(totalValue - dbTotalValue) > double.Epsilon)
                {
                    result.Add(
                        $"Total stimmt nicht überein: " +
                        $"Erwartet({sorted.Count} Kunden)={totalValue};" +
                        $" Ist({sorted.Count} Kunden)={dbTotalValue} " +
                        $"Diff={totalValue - dbTotalValue}");

                    if (realValue.HasValue)
                    {
                        result.Add($"Der echte Wert für {customerIdList.Count} Kunden beträgt: {realValue.Value}");
                    }
                }

                if (cust.Any())
                {
                    result.Add($"Fehlende Kunden: (diff={notInDbValue})");
                    result.AddRange(cust);
                }

                if (missingCustomers.Any())
                {
                    result.Add(
                        $"Es sind dem Bezirk {customerIdList.Count} zugeordnet. In der angegebenen Liste befinden sich aber nur {sorted.Count} Kunden.");
                }

                return result;
            });
        }

        /// <summary>
        /// Clears the shared debug store first, so data from a previous run is not mixed into this
        /// report.
        /// </summary>
        public async Task<string> GetCustomerValues(string district, int year, bool includeEmptyValues = false)
        {
            SalesStatisticsDebug.Clear();

            //Bezirk prüfen und die Kunden ermitteln.
            var customerIds = await _customerService.GetCustomerIdsAndDistricts(district, false, true);
            // Sorting by district and then by id fixes the order in which rows are added to
            // SalesStatisticsDebug.
            customerIds = customerIds.OrderBy(item => item.Item2).ThenBy(item=>item.Item1).ToList();

            return await Task.Factory.StartNew(() =>
            {
                var progress = 0;
                // The progress total counts only the twelve monthly queries per customer; the
                // extra full-year query per customer is not counted.
                var totalProgress = customerIds.Count * 12;

                foreach (var tuple in customerIds)
                {
                    var customerId = tuple.Item1;
                    var districtId = tuple.Item2;

                    for (var month = 1; month <= 12; month++)
                    {
                        var begDate = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();

                        // December rolls over to January 1 of the next year; for 2023 the last
                        // window runs from 2023-12-01 to 2024-01-01, both local midnight converted
                        // to UTC.
                        var nMonth = month < 12
                            ? month + 1
                            : 1;

                        var nYear = month < 12
                            ? year
                            : year + 1;

                        var endDate = new DateTime(nYear, nMonth, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();

                        // The id is padded to ten characters with leading zeros, e.g. "4711"
                        // becomes "0000004711".
                        GetCustomerValues(customerId.PadLeft(10, '0'), districtId, begDate, endDate);

                        this.Progress?.Invoke(this, new SynchronizationEventArgs(string.Empty, ++progress, totalProgress, false, Severity.Warning));
                    }

                    // A thirteenth aggregate per customer covers the whole year, from January 1 of
                    // the year up to January 1 of the next.
                    GetCustomerValues(customerId.PadLeft(10, '0'), districtId,
                        new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime(),
                        new DateTime(year+1, 1, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime());
                }

                // includeEmptyValues is passed straight to ToExcel, which decides whether windows
                // without sales appear in the output.
                var result = SalesStatisticsDebug.ToExcel(includeEmptyValues);

                Logger.Info(result);
                
                // Clearing again after rendering leaves no customer data in the shared store once
                // the text has been returned.
                SalesStatisticsDebug.Clear();

                return result;
            });
        }

        #endregion

        #region Internal class

        /// <summary>
        /// Per-customer accumulator for FindDifferences: the running sum rounded to cents and the
        /// number of rows added.
        /// </summary>
        internal class DebugResult
        {
            public double Value { get; set; }
            public int Count { get; set; }

            public DebugResult()
            {
                Value = 0;
                Count = 0;
            }
        }

        #endregion
    }
}

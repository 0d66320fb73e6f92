/*
 * Declares the sales statistics service. It runs statement queries over a date range or for
 * customer ids, and builds statistic entries for a chosen product or customer tree member. It also
 * keeps selections as pending values to query later, builds where strings for a year or month, and
 * clears persisted data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Wrapper.Statistics;

namespace MisaNor.Core.Services.Articles
{
    public interface ISalesStatisticsService
    {
        /// <summary>
        /// Returns a single double for the period from start to end, optionally narrowed by a where
        /// string such as those built by GetWhereStmtForYear or GetWhereStmtForMonth.
        /// </summary>
        Task<double> SendStmt(DateTime start, DateTime end, string where = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<List<DateValuePair>> SendStmts(string customerIds, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Both selections and customerId are optional. The method takes a CancellationTokenSource
        /// as well as a CancellationToken.
        /// </summary>
        Task<ObservableCollection<StatisticEntryWrapper>> GetSalesStatisticsForTreeMember(CancellationTokenSource tokenSource,
            StatisticWrapper<IProductTreeMember> selectedProduct = null,
            StatisticWrapper<ICustomerTreeMember> selectedCustomer = null,
            string customerId = null,
            CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Stores the current product and customer selection as pending.
        /// GetSalesStatisticsForPendingValues reads such values back by an int identifier.
        /// </summary>
        void SaveSelectedValuesAsPending(StatisticWrapper<IProductTreeMember> selectedProduct,
            StatisticWrapper<ICustomerTreeMember> selectedCustomer);
        string GetWhereStmtForYear(int year);
        /// <summary>
        /// monthDateTime is an int month number, passed together with the year.
        /// </summary>
        string GetWhereStmtForMonth(int monthDateTime, int year);

        Task<List<ArticleSalesStatistic>> GetSalesStatisticsForPendingValues(int identifier);

        string GetCustomerProductSubtitle();

        Task ClearPersistData();
    }
}

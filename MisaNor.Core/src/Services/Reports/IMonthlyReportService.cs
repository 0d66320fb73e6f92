/*
 * Declares loading and saving of monthly reports by int id, either as full lists or as wrappers.
 * Reports can also be filtered by a key string, or chosen by date and an optional user id. Only
 * the two list-all methods accept a CancellationToken.
 */
using MisaNor.Core.Models;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Reports;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Reports
{
    public interface IMonthlyReportService
    {
        Task<MonthlyReport> GetMonthlyReportById(int monthlyReportId);

        Task<List<MonthlyReport>> GetAllMonthlyReports(CancellationToken cancellationToken = default(CancellationToken));

        Task<List<MonthlyReportWrapper>> GetAllMonthlyReportsWrapper(CancellationToken cancellationToken = default(CancellationToken));

        Task<List<MonthlyReportWrapper>> GetAllMonthlyReportsContainingKey(string key);

        Task<MonthlyReport> GetCurrentMonthlyReport(DateTime date, string userId = null);

        Task<MonthlyReport> SaveMonthlyReport(MonthlyReport monthlyReport);
    }
}

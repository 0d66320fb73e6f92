/*
 * Loads monthly travel-expense reports from the SQLite connection and turns them into summary
 * wrappers with totals. GetAllMonthlyReports reads the report, user, travel report and receipt
 * tables once each, then joins them in memory for every report. The wrapper methods pass that list
 * to CreateMonthlyWrappers, which runs the Count helpers over each report's DailyReports.
 * GetMonthlyReportById instead builds one report through separate queries for its user, address,
 * car, daily reports, their cars and the month's receipts. When sales manager mode is active, the
 * list is limited to reports whose UserId equals the current user's DistrictId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Reports;
using Prinonor;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using NodaMoney;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.Services.Reports
{
	
	
	public class MonthlyReportService : DatabaseAware, IMonthlyReportService
	{
		/// <summary>
		/// Read on every GetAllMonthlyReports call for the mode flag and the current user.
		/// </summary>
		private readonly IUserService _userService;
		
		public MonthlyReportService(IDatabaseConnectionService connectionService, IUserService userService) : base(connectionService)
		{
			_userService = userService;
		}
		
		/// <summary>
		/// Writes the report through UpdateItem and hands back the same instance it was given.
		/// </summary>
		public async Task<MonthlyReport> SaveMonthlyReport(MonthlyReport monthlyReport)
		{
			await MainConnection.UpdateItem<MonthlyReport>(monthlyReport);
			
			return monthlyReport;
		}
		
		/// <summary>
		/// With a userId the filter runs in the query; otherwise every user's reports load and the
		/// first match in query order wins. A date in month 3 matches a report with MonthNumber 3
		/// and the same Year; if none matches, the result is null.
		/// </summary>
		public async Task<MonthlyReport> GetCurrentMonthlyReport(DateTime date, string userId = null)
		{
			List<MonthlyReport> monthlyReports;
			
			if (userId != null)
			{
				monthlyReports = await MainConnection.GetAllWithChildrenAsync<MonthlyReport>(mr => mr.UserId.Equals(userId));
			}
			else
			{
				monthlyReports = await MainConnection.GetAllWithChildrenAsync<MonthlyReport>();
			}

			foreach (var monthlyReport in monthlyReports)
			{
				if (monthlyReport.MonthNumber == date.Month && monthlyReport.Year == date.Year)
				{
					return monthlyReport;
				}  
			}

			return null;
		}

		public async Task<List<MonthlyReport>> GetAllMonthlyReports(CancellationToken cancellationToken = new CancellationToken())
		{
			var stopwatch = Stopwatch.StartNew();
			
			// A null filter makes GetTable return every row.
			Expression<Func<MonthlyReport, bool>> where = null;
			
			if (_userService.IsSalesManagerModeActive)
			{
				where = (report) => report.UserId == _userService.CurrentMinorUser.DistrictId;
			}
			
			var monthlyReports = await MainConnection.GetTable<MonthlyReport>(where, false, true, cancellationToken);
			
			var users =  await MainConnection.GetTable<User>(null, false, true, cancellationToken);

			var travelReports = await MainConnection.GetTable<TravelReport>(null, false, true, cancellationToken);
			
			var receipts = await MainConnection.GetTable<Receipt>(null, false, true, cancellationToken);
			
			foreach (var monthlyReport in monthlyReports)
			{
				// On cancellation the list comes back as is: earlier reports are joined, later
				// ones are not, and the descending Date sort is skipped.
				if (cancellationToken.IsCancellationRequested)
				{
					Prinonor.Common.Debugging.Logger.Info("cancelled", "GetAllMonthlyReports");
					stopwatch.Log(null, "GetAllMonthlyReports");
        	    	return monthlyReports;
				}

				// If no user has this DistrictId, User stays null; if several do, the first one is
				// used.
				monthlyReport.User = users.FirstOrDefault(user => user.DistrictId == monthlyReport.UserId);

				// The address is loaded only when the user has an AddressId.
				if (monthlyReport.User?.AddressId != null)
				{
					await monthlyReport.User.LoadAddress(MainConnection);
				}

				monthlyReport.DailyReports = travelReports.Where(item => item.MonthlyReportId == monthlyReport.Id).ToList();

				if (monthlyReport.DailyReports == null)
					continue;
					
				foreach (var travelReport in monthlyReport.DailyReports)
				{
					// Receipts are attached by equal Date and by the monthly report's user.
					travelReport.Receipts = receipts.Where(receipt => receipt.Date.Equals(travelReport.Date) && receipt.UserId == monthlyReport.UserId).ToList();
				}
			}
			
			// Sorts newest first.
			monthlyReports = monthlyReports.OrderByDescending(item => item.Date).ToList();

			stopwatch.Log(null, "GetAllMonthlyReports");

			return monthlyReports.ToList();
		}

		public async Task<List<MonthlyReportWrapper>> GetAllMonthlyReportsWrapper(CancellationToken cancellationToken = new CancellationToken())
		{
			var monthlyReports = await GetAllMonthlyReports(cancellationToken);

			return CreateMonthlyWrappers(monthlyReports);
		}

		public async Task<List<MonthlyReportWrapper>> GetAllMonthlyReportsContainingKey(string key)
		{
			// The key is found case-insensitively anywhere in Month's string form, so "mar"
			// matches a Month that prints as "March".
			var monthlyReports = await GetAllMonthlyReports();
			var reports = monthlyReports.Where(mr => mr.Month.ToString().IndexOf(key, global::System.StringComparison.OrdinalIgnoreCase) >= 0);

			return CreateMonthlyWrappers(reports.ToList());
		}
		
		public async Task<MonthlyReport> GetMonthlyReportById(int monthlyReportId)
		{
			// The recursive load is followed by a second User lookup on DistrictId, which replaces
			// whatever the first load set.
			var monthlyReport = await MainConnection.GetItem<MonthlyReport>(item => item.Id == monthlyReportId, recursive: true);

			monthlyReport.User = await MainConnection.GetItem<User>(item => item.DistrictId == monthlyReport.UserId, recursive: true);

			if (monthlyReport.User != null)
			{
				await monthlyReport.User.LoadAddress(MainConnection);
				monthlyReport.User.Car = await MainConnection.GetItem<Car>(item => item.Id == monthlyReport.User.CarId, recursive: true);
			}

			// Each travel report gets its cars by one query, matched on the same Date and its
			// CreatingUserId.
			monthlyReport.DailyReports = await MainConnection.GetTable<TravelReport>(item => item.MonthlyReportId == monthlyReportId);

			foreach (var report in monthlyReport.DailyReports)
			{
				report.Cars = await MainConnection.GetTable<TravelReportCar>(trp => trp.Date.Equals(report.Date) && trp.UserId == report.CreatingUserId);
			}

			// The window runs from the first of the report's month up to, but not including, the
			// first of the next month. AddMonths carries month 12 into the next year.
			var monthBegin = new DateTime(monthlyReport.Date.Year, monthlyReport.Date.Month, 1);
			var monthEnd = monthBegin.AddMonths(1);
			// These receipts attach to the monthly report itself, not to its daily reports as in
			// GetAllMonthlyReports.
			monthlyReport.Receipts = await MainConnection.GetTable<Receipt>(receipt => 
				receipt.ReceiptDate >= monthBegin && receipt.ReceiptDate < monthEnd && 
				  receipt.UserId.Equals(monthlyReport.UserId));

			return monthlyReport;
		}

		private List<MonthlyReportWrapper> CreateMonthlyWrappers(List<MonthlyReport> monthlyReports)
		{
			var stopwatch = Prinonor.Common.Debugging.Stopwatch.StartNew();
			
			var result = new List<MonthlyReportWrapper>();

			foreach (var monthlyReport in monthlyReports)
			{
				// Overnight, additional and car costs are set to zero. Expenditure starts as the
				// receipt total.
				var wrapper = new MonthlyReportWrapper
				{
				    Month = monthlyReport.Month,
				    Year = monthlyReport.Year,
				    OverNightExpenditure = new Money(0),
				    CateringExpenditure = CountCateringMoneyForMonth(monthlyReport),
				    AdditionalExpenditure = new Money(0),
				    CarExpenditure = new Money(0),
				    AmountReceipts = CountReceiptsForMonth(monthlyReport),
				    Expenditure = CountMoneyForMonth(monthlyReport),
				    TotalKilometres = CountKilometresForMonth(monthlyReport),
				    MonthlyReportId = monthlyReport.Id,
				      
#pragma warning disable 612
                    User = monthlyReport.User,
#pragma warning restore 612
				};
				
				// Adds catering to the receipt total, so receipts of 40 and catering of 12 give
				// 52.
				wrapper.Expenditure = Money.Add(wrapper.Expenditure, wrapper.CateringExpenditure);
				
				result.Add(wrapper);
			}
			
			stopwatch.Log(null,"CreateMonthlyWrappers");
			
			return result;
		}

		/// <summary>
		/// Adds up the receipt counts of all daily reports. A null Receipts list counts as zero.
		/// </summary>
		private int CountReceiptsForMonth(MonthlyReport monthlyReport)
		{
			var total = 0;

			// A null DailyReports list counts as zero receipts.
			if (monthlyReport.DailyReports == null)
			{
				return total;
			}

			foreach (var dailyReport in monthlyReport.DailyReports)
			{
				total += dailyReport.Receipts?.Count ?? 0;
			}

			return total;
		}

		/// <summary>
		/// Sums MoneyValue over the receipts attached to daily reports and skips days whose
		/// Receipts is null.
		/// </summary>
		private Money CountMoneyForMonth(MonthlyReport monthlyReport)
		{
			var total = new Money(0);

			if (monthlyReport.DailyReports == null)
			{
				return total;
			}
			
			foreach (var dailyReport in monthlyReport.DailyReports)
			{
				if (dailyReport.Receipts == null)
					continue;
				
				foreach (var receipt in dailyReport.Receipts)
				{
					total = Money.Add(total, receipt.MoneyValue);
				}
			}
			
			return total;
		}
		
		/// <summary>
		/// Returns all CateringCosts plus all CateringDeduction. Days with costs 10 and 14 and
		/// deductions 2 and 0 give 26.
		/// </summary>
		private Money CountCateringMoneyForMonth(MonthlyReport monthlyReport)
		{
			var catering = new Money(0);
			var deduction = new Money(0);
			
			if (monthlyReport.DailyReports == null)
			{
				return catering;
			}
			
			foreach (var dailyReport in monthlyReport.DailyReports)
			{
				catering = Money.Add(catering, dailyReport.CateringCosts);
				deduction = Money.Add(deduction, dailyReport.CateringDeduction);
			}
			
			return Money.Add(catering, deduction);
		}

		private int CountKilometresForMonth(MonthlyReport monthlyReport)
		{
			// Sums BusinessKilometres over the daily reports, giving 0 when DailyReports is null
			// or empty.
			return monthlyReport.DailyReports?.Aggregate(0, (current, dailyReport) => current + dailyReport.BusinessKilometres) ?? 0;
		}
	}
}

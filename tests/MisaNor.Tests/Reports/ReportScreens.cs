using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Reports
{
    /// <summary>
    /// How the report and holiday screens are reached, as their views reach them.
    /// </summary>
    internal static class ReportScreens
    {
        /// <summary>
        /// AppSession.LoggedIn; the handlers that the views attach to their view models' events
        /// when shown are attached where a view model raises the event unchecked.
        /// </summary>
        public static async Task<AppSession> Start(string user = AppSession.Rep, string password = AppSession.RepPassword)
        {
            var session = await AppSession.LoggedIn(user, password);
            session.Setup.NavigationService.AfterNavigate += (sender, args) =>
            {
                // NewCustomerContactReportView sets its report type box when a report is loaded.
                if (args.ViewModel is NewCustomerContactReportViewModel report) report.FireCurrentReportSet += (s, e) => { };
            };
            return session;
        }

        public static SQLiteAsyncConnectionExt Db(this AppSession session) => session.Resolve<IDatabaseConnectionService>().MainConnection;

        /// <summary>
        /// The Kontaktberichte tile: the Dashboard view's date/type dialog closed with its defaults
        /// (from 1 January three years back until now, all types), then the list loaded as its view
        /// asks once shown.
        /// </summary>
        public static async Task<ContactReportManagementViewModel> OpenContactReports(this AppSession session)
        {
            var dashboard = Assert.IsType<DashboardViewModel>(session.Shown);
            var to = DateTime.UtcNow;
            await session.Do(() => dashboard.DoSwitchToContactReportsManagementView(new DateTime(to.AddYears(-3).Year, 1, 1), to, true, true, true));
            var list = Assert.IsType<ContactReportManagementViewModel>(session.Shown);
            await session.Do(list.ViewInitialized);
            await AppSession.Until(() => !list.IsLoading);
            await session.Settle();
            return list;
        }

        /// <summary>
        /// The Reiseberichte tile (unless shown) and its "new" button: the detail view answers the
        /// screen's date request with its date picker, the date given here; a warning is confirmed.
        /// The report is made by work that the warning's button starts without awaiting; it lowers
        /// the loading flag, raised since the screen opened, when done.
        /// </summary>
        public static async Task<TravelReportDetailViewModel> NewDayReport(this AppSession session, DateTime date)
        {
            var list = session.Shown as TravelReportManagementViewModel
                       ?? Assert.IsType<TravelReportManagementViewModel>(await session.Open("Reiseberichte"));
            var asked = false;
            session.Setup.NavigationService.AfterNavigate += (sender, args) =>
            {
                if (args.ViewModel is TravelReportDetailViewModel detail) detail.DateIsInValid += (s, e) => asked = true;
            };
            await session.Do(() => list.OnNewSingleReportViewClickCommand.Execute(null));
            await AppSession.Until(() => asked);
            var report = Assert.IsType<TravelReportDetailViewModel>(session.Shown);
            var popups = session.Setup.PopupCreator.Shown.Count;
            await session.Do(() => report.CreateAndSetTravelReport(date));
            if (session.Setup.PopupCreator.Shown.Count > popups)
            {
                await session.Do(() => session.Setup.PopupCreator.Last.YesButtonDelegate());
            }
            await AppSession.Until(() => !report.IsLoading);
            await session.Settle();
            return report;
        }

        /// <summary>
        /// A new day report on the date, 8:00 to 16:00 with the company car's mileage unchanged,
        /// on to its single reports (the detail's "next" button).
        /// </summary>
        public static async Task<TravelReportSingleReportsViewModel> SingleReportsOfNewDayReport(this AppSession session, DateTime date)
        {
            var detail = await session.NewDayReport(date);
            detail.TravelSegments[0].Segment.Start = TimeSpan.FromHours(8);
            detail.TravelSegments[0].Segment.End = TimeSpan.FromHours(16);
            var car = detail.Cars.Single(wrapper => !wrapper.IsHeader);
            await session.Do(() => car.EndKilometres = car.StartKilometres);
            await session.Do(() => detail.NextViewCommand.Execute(null));
            return Assert.IsType<TravelReportSingleReportsViewModel>(session.Shown);
        }
    }
}

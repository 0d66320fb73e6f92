/*
 * Tests of day reports and monthly reports run through a logged-in AppSession whose user creates
 * reports as V11. The day-report tests set values as the time pickers, car fields and receipt list
 * would, move on with NextViewCommand to the single reports, and then save or read. The seeded
 * data has a synced November report of V11 with 112 km and one receipt of 4.50, plus a report of
 * V12. The monthly tests open the monthly list by its menu name and check the sums each month
 * shows, including those of the detail screen, which loads in the background.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Tests.Session;
using NodaMoney;
using Xunit;

namespace MisaNor.Tests.Reports
{
    /// <summary>
    /// Jobs 33 and 34: day reports (Reiseberichte) and monthly reports (Monatsberichte).
    /// </summary>
    [Collection("Host")]
    public class TravelReportTests
    {
        /// <summary>
        /// 11 December 2026 is the day every new report in these tests is created for.
        /// </summary>
        private static readonly DateTime Friday = new DateTime(2026, 12, 11);

        [Fact]
        public async Task NewDayReportWithSegmentCarAndReceiptIsStoredForTheNextSynchronisation()
        {
            using var session = await AppSession.LoggedIn();
            var detail = await session.NewDayReport(Friday);
            // Asked without a user, the valid days are the current user's, as the screen got them.
            Assert.Equal(detail.ValidDates, await session.Resolve<ISingleReportService>().GetValidTravelReportDates());

            // The time pickers, the company car's end mileage, a parking receipt and lunch.
            detail.TravelSegments[0].Segment.Start = TimeSpan.FromHours(8);
            // From 8:00 to 17:30 is 9.5 hours; less the 30-minute break below, that gives the "9
            // Stunden" checked later.
            detail.TravelSegments[0].Segment.End = new TimeSpan(17, 30, 0);
            detail.BreakMinutes = TimeSpan.FromMinutes(30);
            // The car list mixes header rows with cars, and Single requires exactly one real car.
            var car = detail.Cars.Single(c => !c.IsHeader);
            // The start mileage is prefilled at 48210; with an end of 48330 the trip comes to 120
            // business kilometres.
            Assert.Equal("48210", car.StartKilometres);
            await session.Do(() => car.EndKilometres = "48330");
            await session.Do(() => detail.AddReceiptCommand.Execute(null));
            // ReceiptIndex selects a type by its position in ReceiptTypes; FindIndex gives -1 if
            // no type is described "Parken".
            detail.Receipts[0].ReceiptIndex = detail.ReceiptTypes.FindIndex(type => type.Description == "Parken");
            detail.Receipts[0].Money = Money.Euro(6.50m);
            await session.Do(() => detail.LunchChecked = true);
            // The catering costs are recalculated after the lunch box is ticked.
            await session.Do(() => detail.CalcAndSetCateringCosts());
            Assert.Equal("9 Stunden", detail.TotalTravelTime);
            Assert.Equal(120, detail.BusinessKilometres);

            await session.Do(() => detail.NextViewCommand.Execute(null));
            var singles = Assert.IsType<TravelReportSingleReportsViewModel>(session.Shown);
            // A new, unsynced report still allows adding single reports.
            Assert.True(singles.CanAddNewReport);
            await session.Do(() => singles.SaveTravelReportCommand.Execute(null));

            var db = session.Db();
            // The report is found by its creator and date, and it is stored as Inserted for the
            // next synchronisation.
            var stored = await db.Table<TravelReport>().Where(r => r.CreatingUserId == "V11" && r.Date == Friday).FirstAsync();
            Assert.Equal(SynchronizationStatus.Inserted, stored.SyncStatus);
            Assert.Equal(120, stored.Kilometres);
            Assert.True(stored.LunchChecked);
            Assert.Equal(6.50m, (await db.Table<Receipt>().Where(r => r.Date == Friday).FirstAsync()).MoneyValueAmount);
            Assert.Equal(48330, (await db.Table<TravelReportCar>().Where(c => c.Date == Friday).FirstAsync()).MileageEnd);
            // Saving a December report leaves December as the last monthly report of V11 for 2026.
            Assert.Equal(Month.Dezember, (await db.Table<MonthlyReport>().Where(m => m.UserId == "V11" && m.Year == 2026).ToListAsync()).Last().Month);
        }

        [Fact]
        public async Task SyncedDayReportShowsItsDayAndSingleReportsReadOnlyAndItsDateIsRefusedForANewOne()
        {
            using var session = await AppSession.LoggedIn();
            var list = Assert.IsType<TravelReportManagementViewModel>(await session.Open("Reiseberichte"));
            // Exactly one listed report of V11 is expected, the synced seed report.
            var synced = list.TravelReportWrappers.Single(r => r.CreatingUserId == "V11");

            await session.Do(() => list.OnTravelReportSingleReportsView(synced.Id));
            var detail = Assert.IsType<TravelReportDetailViewModel>(session.Shown);
            // A synced report opens read-only and shows its stored values: 9 hours, 112 km and one
            // receipt of 4.50.
            Assert.False(detail.IsEditable);
            Assert.Equal("9 Stunden", detail.TotalTravelTime);
            Assert.Equal(112, detail.Kilometres);
            Assert.Equal(4.50m, detail.Receipts.Single().Money.Amount);
            await session.Do(() => detail.NextViewCommand.Execute(null));
            var singles = Assert.IsType<TravelReportSingleReportsViewModel>(session.Shown);
            var visit = Assert.Single(singles.SingleReportWrappers);
            Assert.Equal(("Besuch mit Auftrag", "Salon Haarmonie Inh. Anja Berg"), (visit.Description, visit.Customer));
            // A synced report allows no further single reports.
            Assert.False(singles.CanAddNewReport);
            // The single reports are closed first, then the detail, so the list is back on top.
            await session.Do(() => session.Setup.NavigationService.Close(singles));
            await session.Do(() => session.Setup.NavigationService.Close(detail));

            // The date picker gives the day of the synced report: the screen asks again, with its reason.
            var next = await session.NewDayReport(Friday);
            // refused stays null unless DateIsInValid is raised, and reading its Message would
            // then fail the test.
            TravelReportEventArgs refused = null;
            next.DateIsInValid += (sender, args) => refused = (TravelReportEventArgs)args;
            // Choosing the synced report's own date must raise DateIsInValid with the reason text.
            await session.Do(() => next.CreateAndSetTravelReport(synced.Date));
            Assert.Equal("Dieses Datum kann nicht ausgewält werden, da es vor dem letzten Reisebericht liegt.", refused.Message);
        }

        [Fact]
        public async Task DayReportsAreListedWhenTheUserOfOneIsNotStoredLocally()
        {
            using var session = await AppSession.LoggedIn();
            // V12 is no longer among the local users, his day report still is.
            await session.Db().Table<User>().DeleteAsync(user => user.DistrictId == "V12");
            var list = Assert.IsType<TravelReportManagementViewModel>(await session.Open("Reiseberichte"));
            // Both reports are still listed, V12 before V11, and each wrapper still gives a
            // CreatingUser with its DistrictId.
            Assert.Equal(new[] { "V12", "V11" }, list.TravelReportWrappers.Select(r => r.CreatingUser.DistrictId));
        }

        [Fact]
        public async Task MonthlyReportCountsOnlyTheReceiptsOfItsUser()
        {
            using var session = await AppSession.LoggedIn();
            var parking = await session.Db().Table<Receipt>().Where(r => r.UserId == "V11").FirstAsync();
            // A receipt of 8 euros for V12 on the same date and with the same type as V11's
            // parking receipt.
            await session.Db().InsertAsync(new Receipt { UserId = "V12", Date = parking.Date, ReceiptDate = parking.ReceiptDate, ReceiptTypeId = parking.ReceiptTypeId, MoneyValue = Money.Euro(8m) });
            var list = Assert.IsType<MonthlyReportManagementViewModel>(await session.Open("Monatsberichte"));
            var november = list.MonthlyReportWrappers.Single(m => m.User.DistrictId == "V11");
            // V11's November counts only its own receipt: 1 receipt and 4.50, not 12.50.
            Assert.Equal((1, 4.50m), (november.AmountReceipts, november.Expenditure.Amount));
        }

        [Fact]
        public async Task MonthlyReportsSumTheDayReportsOfTheirMonth()
        {
            using var session = await AppSession.LoggedIn();
            var list = Assert.IsType<MonthlyReportManagementViewModel>(await session.Open("Monatsberichte"));
            var november = list.MonthlyReportWrappers.Single(m => m.User.DistrictId == "V11");
            // The November report sums its day reports: 112 km and 4.50 in expenses.
            Assert.Equal(("November 2026", 112, 4.50m), (november.DisplayDate, november.TotalKilometres, november.Expenditure.Amount));

            // The detail starts loading without being awaited and ends by refreshing all its values.
            var loaded = false;
            // The handler is attached before navigating, so the detail's PropertyChanged can be
            // watched from the moment it is shown.
            session.Setup.NavigationService.AfterNavigate += (sender, args) =>
            {
                // An empty property name announces that all values changed; |= keeps loaded true
                // once it has been set.
                if (args.ViewModel is MonthlyReportDetailViewModel shown) shown.PropertyChanged += (s, e) => loaded |= e.PropertyName == string.Empty;
            };
            // Navigation returns before the loading ends, so the test waits on the flag instead.
            await session.Do(() => list.ShowMonthlyDetailViewModel(november.MonthlyReportId));
            await AppSession.Until(() => loaded);
            var detail = Assert.IsType<MonthlyReportDetailViewModel>(session.Shown);
            Assert.Equal("Monatsbericht November 2026", detail.Title);
            Assert.Equal(112, detail.TotalBusinessKilometres);
            // The November parking total is the single receipt of 4.50.
            Assert.Equal(4.50m, detail.ParkingWrapperMoney.Amount);
        }
    }
}

/*
 * Manages travel reports kept in a local SQLite database. It decides which dates may take a new
 * travel or single report, and it loads reports together with their cars, travel segments,
 * receipts and creating user. Saving runs in one transaction on MainConnection: it attaches
 * pending single reports, shifts the mileages of later reports, deletes dropped child rows, links
 * or creates the month's monthly report, and then writes the children before the report itself.
 * Deleting removes the report and its children, resets the stored mileage in the user settings and
 * detaches out-of-band single reports. Car mileages chain from one day's report to the next, so
 * several methods walk TravelReportCar rows in date order and shift or rebuild MileageStart and
 * MileageEnd.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.Services.Reports
{
    /// <summary>
    /// Queries go through MainConnection or SynchronousMainConnection, which are inherited from
    /// DatabaseAware. PendingReport is the only state kept between calls. The single report service
    /// is resolved from the IoC container at each use rather than injected.
    /// </summary>
    public class TravelReportService : DatabaseAware, ITravelReportService
    {
        /// <summary>
        /// All collaborators are set once in the constructor. They are used for monthly report
        /// lookup, user and settings access, the deleted-state check, and clearing cached
        /// contact-report data.
        /// </summary>
        private readonly IMonthlyReportService _monthlyReportService;
        private readonly IUserService _userService;
        private readonly ISynchronizationService _synchronizationService;
        private readonly IPersistenceService _persistenceService;

        public TravelReportService(
            IDatabaseConnectionService connectionService,
            IMonthlyReportService monthlyReportService,
            IUserService userService,
            ISynchronizationService synchronizationService,
            IPersistenceService persistenceService)
            : base(connectionService)
        {
            _monthlyReportService = monthlyReportService;
            _userService = userService;
            _synchronizationService = synchronizationService;
            _persistenceService = persistenceService;
        }

        /// <summary>
        /// Holds a report between calls. SaveTravelReport clears it after a commit when close is
        /// true, and DeleteTravelReport clears it inside its transaction.
        /// </summary>
        public TravelReport PendingReport { get; set; }

        public async Task<bool> CheckDateForTravelReport(DateTime date)
        {
            // A date that fails the IsValid extension is let through as allowed instead of being
            // rejected.
            if (!date.IsValid())
            {
                return true;
            }

            // The boundary is the newest report that has already synchronized (state Ok), with
            // onlyMyData passed so the user is chosen by GetCorrectUser.
            var report = await GetLastTravelReportOfState(SynchronizationStatus.Ok, onlyMyData: true);

            //Das erste Erstellen eines Berichts
            if (report == null)
            {
                return true;
            }

            Logger.Log($"report.Date={report.Date}; date={date}");
            // Full timestamps are compared, so only a date strictly after the last synchronized
            // report passes. For example, last report at day 2 00:00 and date day 2 00:00 gives
            // false, while date day 3 gives true.
            return report.Date.CompareTo(date) < 0;
        }

        public async Task<bool> CheckDateForSingleReport(DateTime date)
        {
            if (!date.IsValid())
            {
                return true;
            }

            // The earliest still-inserted report takes priority over the last synchronized one. A
            // single report may go on or after the unsent report's day; otherwise it must fall
            // strictly after the last synchronized day.
            var firstInsertedTravelReport = await GetFirstTravelReportOfState(SynchronizationStatus.Inserted);
            var lastOkTravelReport = await GetLastTravelReportOfState(SynchronizationStatus.Ok);

            if (firstInsertedTravelReport != null)
            {
                // The calendar day of date is compared with the stored report Date, including any
                // time part that Date carries.
                return date.Date >= firstInsertedTravelReport.Date ? true : false;
            }
            else
            {
                if (lastOkTravelReport != null)
                {
                    return date.Date > lastOkTravelReport.Date ? true : false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Loads one report by id, optionally limited to a creating user, and then loads the
        /// creating user's address when it has an AddressId.
        /// </summary>
        public async Task<TravelReport> GetTravelReportById(int? id, User user = null, bool withChildren = true)
        {
            Expression<Func<TravelReport, bool>> func = travelReport => travelReport.Id == id;
            if (user != null)
            {
                // Reports are tied to users through DistrictId, which CreatingUserId holds.
                func = func.CombineAnd(travelReport => travelReport.CreatingUserId == user.DistrictId);
            }

            // The user filter is folded into func because GetAllTravelReports ignores its user,
            // onlyMyData and state arguments whenever a func is given.
            var reports = await GetAllTravelReports(null, false, null, func, withChildren);

            reports = reports.FindAll(tr => tr.Id == id);
            var report = reports.FirstOrDefault();

            //Ein ReadOnly-extrahierter User hat keine IDistrict und hat dadurch keine IAddress
            if (report?.CreatingUser?.AddressId != null)
            {
                await report.CreatingUser.LoadAddress(MainConnection);
            }

            return report;
        }

        /// <summary>
        /// Collects every report not yet synchronized. Each one gets the single reports of its day
        /// plus the out-of-band reports sent with it, and the list is ordered by date.
        /// </summary>
        public async Task<List<TravelReport>> GetAllReportsToSync()
        {
            var reports = await GetAllTravelReports(func: report => report.SyncStatus != SynchronizationStatus.Ok);

            var singleReportService = Mvx.IoCProvider.Resolve<ISingleReportService>();
            foreach (var travelReport in reports.ToArray())
            {
                var todaysReports = (await singleReportService.GetAllReportsByDate(travelReport.Date)).ToList();
                var attachedOutOfBandReports = (await singleReportService.GetOutOfBandsSingleReportsWithSendDate(travelReport.Date)).ToList();
                todaysReports.AddRange(attachedOutOfBandReports);
                travelReport.Reports = todaysReports;
            }

            // GetAllTravelReports already sorts ascending by date; this returns the same order as
            // a new list.
            return reports.OrderBy(r => r.Date).ToList();
        }

        [Obsolete("Method is very slow. Use GetTravelReport(DateTime) instead!")]
        public async Task<TravelReport> GetTravelReportByDate(DateTime date, User user, bool onlyMyData = false, List<TravelReport> travelReports = null)
        {
            // A caller can pass an already loaded list to skip the full load with children.
            // Matching is by calendar day, and the first match wins.
            var reports = travelReports ?? await GetAllTravelReports(user, onlyMyData);
            return reports.FirstOrDefault(travelReport => travelReport.Date.Date.Equals(date.Date));
        }

        /// <summary>
        /// Stamps the creation time only if it is not yet valid and the update time on every call,
        /// both in UTC. It then writes the report row alone, without its children and outside any
        /// transaction.
        /// </summary>
        public async Task SaveOutOfBandTravelReport(TravelReport report)
        {
            if (report == null)
            {
                Logger.Log("Report == null");
                return;
            }

            if (!report.CreationDateTime.IsValid())
            {
                report.CreationDateTime = DateTime.UtcNow;
            }
            report.UpdateDateTime = DateTime.UtcNow;

            await MainConnection.UpdateItem(report);
        }

        /// <summary>
        /// Sets the report's date as SendDate on every out-of-band single report that has none, and
        /// on the in-band single reports the service returns as unattached for that date. The
        /// in-band ones are also flagged as sent in another travel report, and both lists are then
        /// written. It runs inside SaveTravelReport's transaction.
        /// </summary>
        public async Task PrepareSingleReportsForSave(TravelReport report)
        {
            var singleReportService = Mvx.IoCProvider.Resolve<ISingleReportService>();
            var unattachedOutOfBandReports = (await singleReportService.GetOutOfBandsSingleReportsWithoutSendDate()).ToList();
            var unattachedInBandReports = (await singleReportService.GetUnattachedSingleReportsInBand(report.Date)).ToList();

            foreach (var singleReport in unattachedOutOfBandReports)
            {
                singleReport.SendDate = report.Date;
                Logger.Log("Sende Einzelbericht vom " + singleReport.Date.ToString() + " in Reisebericht " + report.Date.ToString());
            }

            foreach (var singleReport in unattachedInBandReports)
            {
                singleReport.SendDate = report.Date;
                singleReport.IsSendInOtherTravelReport = true;
                Logger.Log("Sende Einzelbericht vom " + singleReport.Date.ToString() + " in Reisebericht " + report.Date.ToString());
            }

            await MainConnection.UpdateItems(unattachedOutOfBandReports);
            await MainConnection.UpdateItems(unattachedInBandReports);
        }
        /// <summary>
        /// Saves a report and its children in one transaction. On any exception it rolls back and
        /// rethrows, so nothing from the steps below stays written.
        /// </summary>
        public async Task<TravelReport> SaveTravelReport(TravelReport report, bool close = true)
        {
            if (report == null)
            {
                Logger.Log("Report == null");
                return null;
            }

            if (!report.CreationDateTime.IsValid())
            {
                report.CreationDateTime = DateTime.UtcNow;
            }
            report.UpdateDateTime = DateTime.UtcNow;

            // The timestamps are set before the transaction, so they stay on the passed object
            // even after a rollback.
            await MainConnection.BeginTransaction();

            try
            {
                // Order matters here. The mileage shift and the child cleanup both read the stored
                // report by id to compare old and new values, so they must run before the new
                // state is written below.
                await PrepareSingleReportsForSave(report);
                var carsAdjusted = await CheckKilometresForCars(report) != 0;
                await CheckAndDeleteTravelReportItems(report);

                //Monatsbericht
                var monthlyReport = await _monthlyReportService.GetCurrentMonthlyReport(report.Date, report.CreatingUserId);

                // When the month has no monthly report for this user, one is built for the first
                // day of the report's month and saved first, so that its Id can be linked.
                if (monthlyReport == null)
                {
                    monthlyReport = new MonthlyReport
                    {
                        Date = new DateTime(report.Date.Year, report.Date.Month, 1),
                        Month = DateTimeToMonthConverter.GetMonthForDateTime(report.Date),
                        Year = report.Date.Year,
                        User = report.CreatingUser,
                        UserId = report.CreatingUserId
                    };

                    monthlyReport = await _monthlyReportService.SaveMonthlyReport(monthlyReport);
                }
                report.MonthlyReport = monthlyReport;
                // MonthlyReportId stays null if saving the monthly report returned null.
                report.MonthlyReportId = monthlyReport?.Id;

                if (report.TravelSegments != null)
                {
                    foreach (var travelSegment in report.TravelSegments)
                    {
                        // Children carry the report's calendar day and the creating user id. The
                        // loaders find them again by those two values, not by a key pointing to
                        // the report.
                        travelSegment.Date = report.Date.Date;
                        travelSegment.UserId = report.CreatingUserId;
                    }

                    await MainConnection.UpdateItems(report.TravelSegments);
                }

                if (report.Cars != null)
                {
                    foreach (var travelReportCar in report.Cars)
                    {
                        if (travelReportCar.Car == null)
                        {
                            // A link whose Car was not loaded is fetched by CarId with children.
                            var cars = await MainConnection.GetTable<Car>(car => car.Id == travelReportCar.CarId, recursive: true);

                            travelReportCar.Car = cars.FirstOrDefault();
                        }

                        travelReportCar.Date = report.Date.Date;
                        travelReportCar.UserId = report.CreatingUserId;
                        // The Car row is written before the link, so that CarId takes the Id the
                        // car has after the update.
                        await MainConnection.UpdateItem(travelReportCar.Car);
                        travelReportCar.CarId = travelReportCar.Car.Id;
                        await MainConnection.UpdateItem(travelReportCar);
                    }
                }

                if (report.Receipts != null)
                {
                    foreach (var receipt in report.Receipts)
                    {
                        receipt.Date = report.Date.Date;
                        receipt.UserId = report.CreatingUserId;
                    }

                    await MainConnection.UpdateItems(report.Receipts);
                }

                // The report row is written last, after all of its children.
                await MainConnection.UpdateItem(report);

                // Cached contact-report data under these three keys is dropped, so readers do not
                // see data from before the save.
                _persistenceService.ClearData("customercontact_reports");
                _persistenceService.ClearData("internalcontact_reports");
                _persistenceService.ClearData("interest_reports");

                await MainConnection.Commit();
            }
            catch (Exception)
            {
                await MainConnection.Rollback();
                throw;
            }

            // PendingReport is reset only after a successful commit, because an exception leaves
            // the method before this line.
            if (close) PendingReport = null;

            // Returns a fresh load by date and creating user, so the caller gets the stored state
            // with its children instead of the passed object.
            return await GetTravelReportByDate(report.Date, report.CreatingUser);
        }

        /// <summary>
        /// Shifts the mileages of later reports and returns the number of cars changed, showing a
        /// popup when that number is above zero. This happens only when the creating user's car is
        /// neither private nor rented, the report already has an Id, and a later report of the same
        /// user exists.
        /// </summary>
        private async Task<int> CheckKilometresForCars(TravelReport report)
        {
            if (report.CreatingUser.Car == null)
            {
                Logger.Log("car == null");
                return 0;
            }

            // Short-circuiting means the database lookup for later reports runs only when the
            // cheaper checks pass.
            var carAdjusted = !report.CreatingUser.Car.IsPrivateCar && !report.CreatingUser.Car.IsRentedCar && report.Id.HasValue
                              && await CheckIfFollowingTravelReportsExist(report);

            if (carAdjusted)
            {
                var carsAdjusted = await CheckAndEditKilometres(report, report.Cars.ToList());

                if (carsAdjusted > 0)
                {
                    // Picks the singular or plural German noun for the popup text.
                    var word = carsAdjusted > 1 ? "Fahrzeugen" : "Fahrzeug";
                    Mvx.IoCProvider.Resolve<IPopupCreator>().ShowSimplePopup(new PopupOptions("Achtung", $"Die Kilometerstände von {carsAdjusted} {word} wurde automatisch angepasst. Bitte prüfen Sie nachfolgende Berichte."));
                }

                return carsAdjusted;
            }

            return 0;
        }

        [Obsolete("Method is very slow. Use GetTravelReport(SingleReport) instead!")]
        public async Task<TravelReport> GetTravelReportForSingleReport(SingleReport singleReport)
        {
            if (singleReport != null)
            {
                return await GetTravelReportByDate(singleReport.Date, singleReport.User);
            }

            return null;
        }

        /// <summary>
        /// Requires a non-null single report with a non-blank UserId. When its User is not loaded,
        /// a bare User carrying UserId as DistrictId is enough, because the query only reads
        /// DistrictId.
        /// </summary>
        public async Task<TravelReport> GetTravelReport(SingleReport singleReport)
        {
            SimpleContracts.RequiresNotNull(singleReport, nameof(singleReport));

            SimpleContracts.Requires(!string.IsNullOrWhiteSpace(singleReport.UserId),
                "UserId is null or empty!");

            return await GetTravelReport(singleReport.Date, singleReport.User ?? new User { DistrictId = singleReport.UserId });
        }

        /// <summary>
        /// Fetches at most one report, without children, through a direct SQL query on user and
        /// stored day.
        /// </summary>
        public async Task<TravelReport> GetTravelReport(DateTime date, User user, bool onlyMyData = false)
        {
            SimpleContracts.RequiresNotNull(user, nameof(user));

            // The query compares the stored tick count directly, so only the calendar day of the
            // value is used, whatever its kind.
            long ticks = date.Date.Ticks;
            // With onlyMyData the current user's DistrictId is used and the passed user is
            // ignored, although the passed user must still be non-null.
            var userId = onlyMyData ? _userService.CurrentUser.DistrictId : user.DistrictId;
            var map = ((SQLiteConnection)SynchronousMainConnection).GetMapping<TravelReport>();
            // The tick count is written into the SQL text while the user id is a parameter. Only
            // rows whose stored Date equals midnight of that day match; for example, a date at
            // 14:30 is turned into that day's midnight ticks first.
            var sql = $"SELECT * FROM {map.TableName} WHERE {nameof(TravelReport.CreatingUserId)}=? AND {nameof(TravelReport.Date)}={ticks}";
            var table = await MainConnection.QueryAsync<TravelReport>(sql, userId);
            // Two or more rows for the same user and day break the contract checked here.
            SimpleContracts.Requires(table.Count <= 1, $"Date={date}; User={userId}! More than one TravelReport: Sql={sql}");

            return table.FirstOrDefault();
        }

        // Check für Tage, die keinen Reisebericht haben
        public async Task<TravelReportEventArgs> CheckDateForTravelReport(DateTime date, User user = null, bool onlyMyData = false)
        {
            // Works out the message and flags for a date picked for a new travel report. The first
            // allowed day is the day after the user's latest report.
            var lastDate = await GetFirstDateOfPossibleTravelReport(user, onlyMyData);

            var unAttachedReports = false;
            var singleReportService = Mvx.IoCProvider.Resolve<ISingleReportService>();
            // Single reports before the date that have no valid send date but are flagged as sent
            // in another travel report count as unattached.
            IEnumerable<SingleReport> reports = await singleReportService.GetAllSingleReports(user);
            reports = reports.Where(item => item.Date.CompareTo(date) < 0 &&
                                            !item.SendDate.IsValid() &&
                                            item.IsSendInOtherTravelReport);

            if (reports.Any())
            {
                unAttachedReports = true;
            }

            // Berichtsbuch ist leer
            if (lastDate.Equals(DateTime.MinValue) && !unAttachedReports)
            {
                // With no report and no unattached single reports, any date is accepted without a
                // message.
                return new TravelReportEventArgs(null, true, false, false);
            }

            // A date before the first allowed day is refused.
            if (lastDate.CompareTo(date) > 0)
            {
                return new TravelReportEventArgs("Dieses Datum kann nicht ausgewält werden, da es vor dem letzten Reisebericht liegt.", false, false, false);
            }

            // The unattached single report warning is returned before any gap in working days is
            // counted.
            if (unAttachedReports)
            {
                return new TravelReportEventArgs("Es liegt mindestens ein Kontaktbericht ohne Reisebericht vor diesem Datum vor. Da Reiseberichte nur chronologisch angeordnet werden können, würde der Kontaktbericht dem neuen Reisebericht zugeordnet werden. Fortfahren?", true, true, true);
            }

            // Tage zählen wo noch kein Reisebericht vorhanden ist
            int difference = 0;
            // count is the fractional number of days from the first allowed day to the date. For
            // example, a last report on Friday makes Saturday the first allowed day; picking the
            // next Tuesday at 00:00 gives count 3, and the loop checks Saturday, Sunday and
            // Monday, so difference is 1 unless Monday is a holiday. A time of day on date raises
            // count to, say, 3.5, and then Tuesday is checked as well.
            var count = date.Subtract(lastDate).TotalDays;

            for (int i = 0; i < count; i++)
            {
                var currentDate = lastDate.AddDays(i);

                if (currentDate.IsWeekendOrHolidays() == false)
                {
                    difference++;
                }
            }

            if (difference == 1)
            {
                return new TravelReportEventArgs("Für den letzten Werktag liegt kein Reisebericht vor. Da Reiseberichte nur chronologisch angeordnet werden können, ist es nicht mehr möglich Berichte vor diesem Datum zu erstellen. Fortfahren?", true, true, false);
            }
            else if (difference > 1)
            {
                return new TravelReportEventArgs(string.Format("Für die letzten {0} Werktage liegen keine Reiseberichte vor. Da Reiseberichte nur chronologisch angeordnet werden können, ist es nicht mehr möglich Berichte vor diesem Datum zu erstellen. Fortfahren?", difference), true, true, false);
            }

            return new TravelReportEventArgs(null, true, false, false);
        }

        /// <summary>
        /// Returns the day after the latest report's calendar day, or DateTime.MinValue when there
        /// is none. CheckDateForTravelReport reads MinValue as an empty report book.
        /// </summary>
        public async Task<DateTime> GetFirstDateOfPossibleTravelReport(User user = null, bool onlyMyData = false)
        {
            var report = await GetLastTravelReport(user, onlyMyData);
            return report?.Date.Date.AddDays(1) ?? DateTime.MinValue;
        }

        /// <summary>
        /// Reads the highest stored Date among the user's reports and returns the following day.
        /// With no report it returns the earliest entry of validDates, or DateTime.MinValue when
        /// validDates is null or empty.
        /// </summary>
        public async Task<DateTime> GetFirstPossibleDateForTravelReport(List<DateTime> validDates, User user, bool onlyMyData = false)
        {
            //Eigene Reiseberichte mit höchstem Datum lesen
            TravelReport report = null;
            // Single quotes are doubled because the district id is placed straight into the SQL
            // text.
            var districtId = user.DistrictId?.Replace("'", "''");
            // With a single MAX aggregate, SQLite takes the bare tr.Date column from the row that
            // holds the maximum, so column 0 carries the highest Date.
            var sql = $"SELECT tr.Date, MAX(Date)from travel_reports tr WHERE tr.CreatingUserId = '{districtId}'";

            try
            {
                // This runs on the raw SQLite handle, so it blocks even though the method is
                // async. Column 0 holds the date as ticks. MAX gives a single row, and that row is
                // NULL when there are no reports, in which case no report is built.
                var statement = SQLite3.Prepare2(((SQLiteConnection)SynchronousMainConnection).Handle, sql);

                while (SQLite3.Step(statement) == SQLite3.Result.Row)
                {
                    var index = 0;
                    if (SQLite3.ColumnType(statement, index) == SQLite3.ColType.Null)
                    {
                        break;
                    }
                    report = new TravelReport
                    {
                        Date = new DateTime(SQLite3.ColumnInt64(statement, index), DateTimeKind.Utc)
                    };

                    break;
                }
                SQLite3.Finalize(statement);
            }
            catch (Exception ex)
            {
                // User keine Reisberichte vorhanden
                Debug.WriteLine(ex.Message);
            }

            // validDates are ordered by calendar day, but the chosen entry is returned as stored,
            // time part included.
            if (report == null && validDates != null && validDates.Any())
            {
                var sortedDates = validDates.OrderBy(item => item.Date);
                return sortedDates.FirstOrDefault();
            }

            return report?.Date.Date.AddDays(1) ?? DateTime.MinValue;
        }

        public async Task<List<TravelReport>> GetTravelReportsByMonthId(int? monthId, User user = null)
        {
            return await GetAllTravelReports(user, func: tr => tr.MonthlyReportId == monthId);
        }

        /// <summary>
        /// Gibt den letzten Reisebericht vor dem heutigen Tag zurück
        /// </summary>
        /// <returns></returns>
        public async Task<TravelReport> GetLastTravelReport(User user = null, bool onlyMyData = false)
        {
            // Reports arrive sorted ascending by Date with children loaded, so Last is the one
            // with the latest Date.
            var reports = await GetAllTravelReports(user, onlyMyData);
            return reports == null || reports.Count == 0 ? null : reports.Last();
        }

        public async Task<TravelReport> GetLastTravelReportOfState(SynchronizationStatus state, User user = null, bool onlyMyData = false, bool withChildren = true)
        {
            var map = ((SQLiteConnection)SynchronousMainConnection).GetMapping<TravelReport>();
            // The user whose reports are searched is picked by GetCorrectUser from the passed user
            // and onlyMyData.
            user = _userService.GetCorrectUser(user, onlyMyData);

            //Alle Reiseberichte des UserId und state lesen
            var stateAndUserTable = $"SELECT * FROM {map.TableName} WHERE SyncStatus={(int)state} AND CreatingUserId=?";
            // The inner query filters by state and user, the middle one takes their latest Date,
            // and the outer query returns every row with that Date. LastOrDefault then picks the
            // last row returned.
            var maxDateTable = $"SELECT MAX({nameof(TravelReport.Date)}) FROM ({stateAndUserTable})"; //Aus stateUserTable das Datum mit MAX suchen
            var sql = $"SELECT * FROM {map.TableName} WHERE Date=({maxDateTable})";

            var reports = await MainConnection.QueryAsync<TravelReport>(sql, user.DistrictId);
            var report = reports?.LastOrDefault();

            if (report != null && report.SyncStatus != state && report.CreatingUserId != user.DistrictId)
            {
                throw new InvalidDataException(
                    $"report.SyncState[{report.SyncStatus}] != state[{state}] oder report.CreatingUserId[{report.CreatingUserId}] != user[{user.DistrictId}]");
            }

            // Children are loaded by the report's date. The creating user and that user's district
            // and car are then read by their ids.
            if (withChildren && report != null)
            {
                report.Cars = await GetTravelReportCarsByDate(report.Date, report.CreatingUser);
                report.TravelSegments = await GetTravelSegmentsByDate(report.Date, report.CreatingUser);
                report.Receipts = await GetAllReceiptsByDate(report.Date, report.CreatingUser);

                // Without a stored user for CreatingUserId, the report is returned with its
                // children but with no user.
                report.CreatingUser = await MainConnection.GetItem<User>(item => item.DistrictId == report.CreatingUserId);

                //Prüfen ob alle CreatingUser der Berichte gesetzt sind 
                if (report.CreatingUser == null)
                {
                    Logger.Log($"report.CreatingUserId = {report.CreatingUserId}:: User == null");
                    return report;
                }

                if (report.CreatingUser.DistrictId != null)
                {
                    report.CreatingUser.District = await MainConnection.GetItem<District>(item =>
                        item.Id == report.CreatingUser.DistrictId);
                }

                //Bereits geschrieben Auto ohne property-car
                if (report.CreatingUser.CarId != null)
                {
                    report.CreatingUser.Car = await MainConnection.GetAsync<Car>(report.CreatingUser.CarId);
                }
            }

            return report;
        }

        /// <summary>
        /// Reports come sorted ascending by date, so FirstOrDefault gives the oldest report in that
        /// state, or null.
        /// </summary>
        public async Task<TravelReport> GetFirstTravelReportOfState(SynchronizationStatus state, User user = null, bool onlyMyData = false, bool withChildren = true)
        {
            var reports = await GetAllTravelReports(user, onlyMyData, state, null, withChildren);
            return reports?.FirstOrDefault();
        }

        /// <summary>
        /// Loads reports and, when withChildren is true, their users and child rows. A given func
        /// is used as is; otherwise a state filter and, when onlyMyData or a user is set, a
        /// creating-user filter are combined with AND.
        /// </summary>
        public async Task<List<TravelReport>> GetAllTravelReports(User user = null, bool onlyMyData = false,
            SynchronizationStatus? state = null, Expression<Func<TravelReport, bool>> func = null, bool withChildren = true)
        {
            Expression<Func<TravelReport, bool>> conditionFunc = func;
            if (conditionFunc == null)
            {
                if (state != null)
                {
                    conditionFunc = travelReport => travelReport.SyncStatus == state;
                }

                if (onlyMyData || user != null)
                {
                    // A passed user wins over the current user; onlyMyData alone uses the current
                    // user's DistrictId.
                    var districtId = user?.DistrictId ?? _userService.CurrentUser.DistrictId;
                    Expression<Func<TravelReport, bool>> userFunc = travelReport => travelReport.CreatingUserId == districtId;
                    conditionFunc = userFunc.CombineAnd(conditionFunc);
                }
            }

            var allReports = await MainConnection.GetTable(conditionFunc, recursive: true);
            List<TravelReport> reports = new List<TravelReport>();

            if (allReports != null)
            {
                reports = withChildren ? await GetAllTravelReportsWithChildren(allReports) : allReports;

                // Sorts in place ascending by Date. GetLastTravelReport,
                // GetFirstTravelReportOfState and the other callers that take first or last rely
                // on this order.
                reports.Sort((a, b) => a.Date.CompareTo(b.Date));
            }

            return reports;
        }

        /// <summary>
        /// Sets CreatingUser on reports that name a user id but have no loaded user. Each distinct
        /// DistrictId is read from the database once and then reused from a local list for later
        /// reports of the same user.
        /// </summary>
        public async Task LoadCreatingUserForTravelReports(List<TravelReport> allReports)
        {
            var users = new List<User>();
            foreach (var travelReport in allReports)
            {
                if (!string.IsNullOrWhiteSpace(travelReport.CreatingUserId) && travelReport.CreatingUser == null)
                {
                    var user = users.Where(item => item.DistrictId == travelReport.CreatingUserId).FirstOrDefault();

                    if(user == null)
                    {
                        var result = await MainConnection.GetTable<User>(item =>
                                    item.DistrictId == travelReport.CreatingUserId, recursive: true);
                        // A user whose row is not stored locally stands in as a bare user with
                        // the district id, so the report and its children still load.
                        travelReport.CreatingUser  = result.FirstOrDefault() ?? new User { DistrictId = travelReport.CreatingUserId };

                        //Adresse laden, weil info werden später noch gebraucht
                        await travelReport.CreatingUser.LoadAddress(MainConnection);
                        users.Add(travelReport.CreatingUser);

                    }
                    else
                    {
                        travelReport.CreatingUser = user;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the creating users first, because the child lookups below filter by that user. It
        /// then fills cars, segments and receipts for each report, along with the user's district
        /// and car.
        /// </summary>
        private async Task<List<TravelReport>> GetAllTravelReportsWithChildren(
            List<TravelReport> allReports)
        {
            var reports = new List<TravelReport>();

            await LoadCreatingUserForTravelReports(allReports);

            foreach (var travelReport in allReports)
            {
                travelReport.Cars = (await GetTravelReportCarsByDate(travelReport.Date, travelReport.CreatingUser));
                travelReport.TravelSegments =
                    (await GetTravelSegmentsByDate(travelReport.Date, travelReport.CreatingUser));
                travelReport.Receipts = (await GetAllReceiptsByDate(travelReport.Date, travelReport.CreatingUser));

                // CreatingUser is used here without a null check; LoadCreatingUserForTravelReports
                // sets it for every report that names its creating user.
                if (travelReport.CreatingUser.DistrictId != null)
                {
                    travelReport.CreatingUser.District =
                        await MainConnection.GetItem<District>(item => item.Id == travelReport.CreatingUser.DistrictId);
                }

                //Bereits geschrieben Auto ohne property-car
                if (travelReport.CreatingUser.CarId != null)
                    travelReport.CreatingUser.Car =
                        await MainConnection.GetAsync<Car>(travelReport.CreatingUser.CarId);

                reports.Add(travelReport);
            }

            return reports;
        }

        /// <summary>
        /// Loads all reports of the same creating user, sorts them by date, and returns true when
        /// the given report is not the last one. If its Id is not found, FindIndex gives -1, which
        /// is below Count - 1 whenever at least one report exists, so that also returns true.
        /// </summary>
        public async Task<bool> CheckIfFollowingTravelReportsExist(TravelReport report)
        {
            var allReports = await MainConnection.GetAllWithChildrenAsync<TravelReport>(rep => rep.CreatingUserId.Equals(report.CreatingUserId), false);
            allReports = allReports.OrderBy(rep => rep.Date).ToList();
            var index = allReports.FindIndex(rep => rep.Id.Equals(report.Id));
            if (index < allReports.Count() - 1)
                return true;

            return false;
        }

        public async Task<List<ReceiptType>> GetAllReceiptTypes()
        {
            return await MainConnection.GetTable<ReceiptType>();
        }

        /// <summary>
        /// Reads the segments of the calendar day and keeps those the user may read that also
        /// belong to that user. A null user falls back to the current user.
        /// </summary>
        public async Task<List<TravelSegment>> GetTravelSegmentsByDate(DateTime date, User user = null)
        {
            user = user ?? _userService.CurrentUser;

            var segments = await MainConnection.GetTable<TravelSegment>(item => item.Date.Equals(date.Date), recursive: true);
            return segments.Where(s => _userService.UserCanReadUserData(s.UserId, user) &&
                                       user.DistrictId == s.UserId).ToList();
        }

        /// <summary>
        /// Works like GetTravelSegmentsByDate: rows of the calendar day, kept only when readable by
        /// and belonging to the user.
        /// </summary>
        public async Task<List<TravelReportCar>> GetTravelReportCarsByDate(DateTime date, User user = null)
        {
            user = user ?? _userService.CurrentUser;

            var cars = await MainConnection.GetTable<TravelReportCar>(item => item.Date.Equals(date.Date), true);
            return cars.Where(c => _userService.UserCanReadUserData(c.UserId, user) &&
                                   user.DistrictId == c.UserId).ToList();
        }

        /// <summary>
        /// The user id goes into the query only when a user is known. With neither a passed nor a
        /// current user, receipts of every user for that day are read before the read-permission
        /// filter.
        /// </summary>
        public async Task<List<Receipt>> GetAllReceiptsByDate(DateTime date, User user = null)
        {
            user = user ?? _userService.CurrentUser;

            List<Receipt> receipts;
            if (user == null)
            {
                receipts = await MainConnection.GetTable<Receipt>(item => item.Date.Equals(date.Date), recursive: true);
            }
            else
            {
                receipts = await MainConnection.GetTable<Receipt>(item => item.Date.Equals(date.Date) && user.DistrictId == item.UserId, recursive: true);
            }

            // All receipt types are loaded once and matched by ReceiptTypeId in memory. A receipt
            // whose type is not found gets null.
            var receiptTypes = await MainConnection.GetTable<ReceiptType>(recursive: true);
            receipts = receipts.Where(item => _userService.UserCanReadUserData(item.UserId, user)).ToList();

            foreach (var receipt in receipts)
            {
                receipt.ReceiptType = receiptTypes.FirstOrDefault(item => item.Id == receipt.ReceiptTypeId);
            }

            return receipts;
        }

        /// <summary>
        /// Anpassung von Kilometerständen bei rückwirkender Bearbeitung des Reiseberichts
        /// </summary>
        public async Task<int> CheckAndEditKilometres(TravelReport report, List<TravelReportCar> newCars)
        {
            // Compares each stored car's MileageEnd with the edited car of the same CarId and
            // shifts that car's rows from the report's day on by the difference. For example, a
            // stored end of 12000 edited to 12150 adds 150 to this row and every later one. It
            // returns how many cars changed.
            var originalReport = await GetTravelReportById(report.Id);
            var editedCounter = 0;

            if (originalReport == null)
            {
                Logger.Log("Report == null");
                return 0;
            }

            //Für das Auto von dem Anwender
            for (var i = 0; i < originalReport.Cars.Count; i++)
            {
                var originalCar = originalReport.Cars[i];
                // An edited car is matched only when its Car object is loaded.
                var indexCar = newCars.FindIndex(car => car.Car != null && car.Car.Id == originalCar.CarId);

                //Auto von dem Anwender nicht vorhanden
                if (indexCar < 0)
                    continue;

                var editedCar = newCars[indexCar];
                var difference = editedCar.MileageEnd - originalCar.MileageEnd;

                if (difference != 0)
                {
                    editedCounter++;
                    //Wenn Mileage geändert wird, müssen alle Folgemileages geändert werden
                    await AdjustKilometresForCar(originalCar, difference);
                }
            }

            return editedCounter;
        }

        /// <summary>
        /// Über settings.mileages werden Kilometersstände direkt verglichen
        /// Falls Änderungen an einem vorhandenen Wert, oder ein neue Wert zwischen den vorhandenen Kilomterständen
        /// hinzukommt, wird dagegen nichts berücksichtigt
        /// </summary>
        public async Task<List<DateTime>> AdjustKilometressFromStart(List<Mileage> mileages)
        {
            // Null or empty input changes nothing and returns an empty list.
            if(mileages == null || !mileages.Any()) return new List<DateTime>();
            
            var reports = await GetAllTravelReports(onlyMyData: true);
            // Only the user's reports that are not yet synchronized are rewritten, taken in
            // ascending date order.
            reports = reports.Where(item => item.SyncStatus != SynchronizationStatus.Ok).ToList();

            var cars = await MainConnection.GetTable<TravelReportCar>(recursive: true);

            var result = new List<DateTime>();
            var dict = new Dictionary<string, int>();
            foreach (var mileage in mileages)
            {
                // When a licence appears twice, the last mileage value for it is kept.
                dict[mileage.License] = mileage.Value;
            }

            var changedCars = new List<TravelReportCar>();


            foreach (var travelReport in reports)
            {
                var recalculated = false;

                //car sind localCars mit demselben Datum wie travelReport
                travelReport.Cars = cars.Where(item => item.Date == travelReport.Date &&
                                                       _userService.UserCanWriteUserData(item.UserId, null, true)).ToList();

                if(travelReport.Cars == null)
                {
                    Logger.Log($"TravelReport[Date={travelReport.Date}; ID={travelReport.Id}] hat gar kein Auto!");
                    continue;
                }

                foreach (var travelReportCar in travelReport.Cars)
                {
                    if (travelReportCar.Car == null)
                    {
                        travelReportCar.Car = await MainConnection.GetItem<Car>(car =>
                            car.Id == travelReportCar.CarId);
                    }
                    if(travelReportCar.Car == null)
                    {
                        Logger.Log($"travelReportCar[{travelReportCar.Id}; {travelReportCar.License}] == null");
                        continue;
                    }

                    var start = 0;
                    // Rows whose licence has no start value are left as they are.
                    if (!dict.TryGetValue(travelReportCar.License, out start))
                    {
                        continue;
                    }

                    recalculated = true;
                    // Each row keeps its driven distance, and its end becomes the next start for
                    // that licence. For example, a start of 10000 and a row from 9800 to 9900
                    // becomes 10000 to 10100, and 10100 seeds the next day.
                    var diff = travelReportCar.MileageEnd - travelReportCar.MileageStart;
                    travelReportCar.MileageStart = start;
                    var end = start + diff;
                    travelReportCar.MileageEnd = end;
                    dict[travelReportCar.License] = end;
                    
                    changedCars.Add(travelReportCar);

                    await MainConnection.UpdateItem(travelReportCar);
                }

                // Only dates of reports where at least one car row was rewritten are returned.
                if (recalculated)
                    result.Add(travelReport.Date);
            }

            return result;
        }

        /// <summary>
        /// Adds difference to MileageStart and MileageEnd of every row of that car from the given
        /// row's calendar day onward, in date order.
        /// </summary>
        public async Task AdjustKilometresForCar(TravelReportCar car, int difference)
        {
            var cars = await MainConnection.GetTable<TravelReportCar>(trc => trc.CarId == car.CarId,  recursive: true);
            cars = cars.OrderBy(trc => trc.Date).ToList();

            var settings = await _userService.LoadSettings();
            var mileages = settings.Mileages;

            //Akutellen TravelReport finden
            var indexCar = cars.FindIndex(c => c.Date.Date == car.Date.Date);

            if (indexCar == -1)
                return;

            //Folge TravelReports werden angepasst
            for (var i = indexCar; i < cars.Count; i++)
            {
                var carToEdit = cars[i];

                if(carToEdit.Car == null)
                {
                    var localCars = await MainConnection.GetTable<Car>(item =>
                           item.Id == carToEdit.CarId, recursive: true);

                    carToEdit.Car = localCars.FirstOrDefault();
                }
                
                // A row whose MileageStart is 0 keeps both of its values.
                if (carToEdit.MileageStart == 0)
                {
                    continue;
                }

                carToEdit.MileageStart = carToEdit.MileageStart + difference;
                carToEdit.MileageEnd = carToEdit.MileageEnd + difference;
                await MainConnection.UpdateItem(carToEdit);
            }
        }

        /// <summary>
        /// Reads every report-car row and every car, links each row to its car in memory, and keeps
        /// the rows whose car is rented. Rows with no matching car are dropped.
        /// </summary>
        public async Task<List<TravelReportCar>> GetRentedCars()
        {
            var travelReports = await MainConnection.GetTable<TravelReportCar>(recursive: true);
            var cars = await MainConnection.GetTable<Car>(recursive: true);

            foreach (var report in travelReports)
            {
                var car = cars.Where(item => item.Id == report.CarId).FirstOrDefault();

                report.Car = car;
            }

            return travelReports.Where(car => car.Car != null && car.Car.IsRentedCar).ToList();
        }

        public async Task<bool> CanDeleteTravelReport(TravelReport report)
        {
            if (report == null)
            {
                Logger.Log("report == null");
                return false;
            }

            var lastReport = await GetLastTravelReport(onlyMyData: true);

            // Deletion needs a report the synchronization service does not mark as deleted, whose
            // day is on or after the latest own report's day. With no own report, any report not
            // marked deleted passes.
            var res = !_synchronizationService.CheckIfDeleted(report) && (lastReport == null || report.Date.Date.CompareTo(lastReport.Date.Date) >= 0);

            if(!res)
            {
                // The inputs of a refused check are logged to help trace why deletion was refused.
                var deleted = _synchronizationService.CheckIfDeleted(report);
                var reportDate = report.Date.Date.ToString("dd-MM-yyyy");
                var lastReportDate = lastReport == null ? "null" : lastReport.Date.Date.ToString("dd-MM-yyyy");

                Logger.Log($"lastReport={lastReport}; report.Deleted={deleted}; report.Date={reportDate}; lastReport.Date={lastReportDate}");
            }

            return res;
        }

        /// <summary>
        /// Deletes the report with its receipts, segments and cars in one transaction, then resets
        /// the stored mileage, clears caches and detaches out-of-band single reports. It returns
        /// false without changing anything when CanDeleteTravelReport refuses, and rolls back and
        /// rethrows on any exception.
        /// </summary>
        public async Task<bool> DeleteTravelReport(TravelReport report)
        {
            if (!await CanDeleteTravelReport(report))
                return false;

            TravelReportCar lastValidCar = null;
            await MainConnection.BeginTransaction();

            try
            {
                // Cars missing their Car object are loaded by CarId before the licence comparison
                // below.
                foreach (var travelReportCar in report.Cars.Where(tc => tc.Car == null).ToList())
                {
                    var cars = await MainConnection.GetTable<Car>(car => car.Id == travelReportCar.CarId, recursive: true);

                    travelReportCar.Car = cars.FirstOrDefault();
                }

                var userCar = _userService.CurrentUser.Car;

                if (userCar != null)
                {
                    // lastValidCar is chosen before the rows are deleted, as the last of the
                    // report's cars whose License equals the user's car plate.
                    lastValidCar = report.Cars.Where(car => car.License?.Equals(userCar.LicensePlate) ?? false)
                        .LastOrDefault();
                }

                await MainConnection.DeleteItem(report);
                await MainConnection.DeleteItems(report.Receipts);
                await MainConnection.DeleteItems(report.TravelSegments);
                await MainConnection.DeleteItems(report.Cars);

                // Runs after the deletes, so only the remaining rows decide the mileage written to
                // the settings.
                await AdjustKilometresInSettings(lastValidCar);

                PendingReport = null;

                _persistenceService.ClearData("customercontact_reports");
                _persistenceService.ClearData("internalcontact_reports");
                _persistenceService.ClearData("interest_reports");

                await PrepareSingleReportsForDelete(report.Date);

                await MainConnection.Commit();
            }
            catch (Exception)
            {
                await MainConnection.Rollback();
                throw;
            }

            return true;
        }

        /// <summary>
        /// Clears the SendDate of out-of-band single reports sent with the deleted report's date.
        /// Both those reports and the still unsent ones are passed to UpdateOutOfBandState, and
        /// both lists are then written.
        /// </summary>
        private async Task PrepareSingleReportsForDelete(DateTime date)
        {
            var singleReportService = Mvx.IoCProvider.Resolve<ISingleReportService>();
            var attachedOutOfBandReports = (await singleReportService.GetOutOfBandsSingleReportsWithSendDate(date)).ToList();
            var unattachedOutOfBandReports = (await singleReportService.GetOutOfBandsSingleReportsWithoutSendDate()).ToList();

            foreach (var singleReport in attachedOutOfBandReports)
            {
                // The default DateTime, equal to DateTime.MinValue, marks the report as no longer
                // sent.
                singleReport.SendDate = new DateTime();
                await singleReportService.UpdateOutOfBandState(singleReport);
                Logger.Log("Löse Einzelbericht vom " + singleReport.Date.ToString() +
                                    " aus zu löschendem Reisebericht " + date.ToString());
            }

            foreach (var singleReport in unattachedOutOfBandReports)
            {
                await singleReportService.UpdateOutOfBandState(singleReport);
                Logger.Log("Löse Einzelbericht vom " + singleReport.Date.ToString() +
                                    " aus zu löschendem Reisebericht " + date.ToString());
            }

            await MainConnection.UpdateItems(attachedOutOfBandReports);
            await MainConnection.UpdateItems(unattachedOutOfBandReports);
        }

        /// <summary>
        /// Sets the settings mileage for the user's car plate to the highest MileageEnd among the
        /// remaining rows of that plate. With no rows left, it uses the MileageStart of the deleted
        /// report's car instead. For example, deleting the only row, 12000 to 12150, sets the value
        /// to 12000.
        /// </summary>
        private async Task AdjustKilometresInSettings(TravelReportCar lastValidCar)
        {
            var userCar = _userService.CurrentUser.Car;

            if (userCar != null)
            {
                var license = userCar.LicensePlate;

                var cars = await MainConnection.GetTable<TravelReportCar>(item => item.License == license, true);

                // With no rows left and no car from the deleted report, the settings are left
                // unchanged.
                if (!cars.Any())
                {
                    if (lastValidCar != null)
                    {
                        var settings1 = await _userService.LoadSettings();
                        foreach (var mileage in settings1.Mileages)
                        {
                            if (mileage.License.Equals(license))
                            {
                                mileage.Value = lastValidCar.MileageStart;
                            }
                        }
                        await _userService.SaveSettings(settings1);
                    }

                    return;
                }

                // Rows are ordered by MileageEnd rather than date, so the largest end value wins.
                cars = cars.OrderBy(item => item.MileageEnd).ToList();

                var car = cars.LastOrDefault();

                if (car.Car == null)
                {
                    var localCars = await MainConnection.GetTable<Car>(item =>
                        item.Id == car.CarId, recursive: true);

                    car.Car = localCars.FirstOrDefault();
                }

                var settings = await _userService.LoadSettings();
                foreach (var mileage in settings.Mileages)
                {
                    if (mileage.License.Equals(license))
                    {
                        mileage.Value = car.MileageEnd;
                    }
                }
                await _userService.SaveSettings(settings);
            }
        }

        /// <summary>
        /// Gives the start mileage for the current user's car. Without any report row for its
        /// plate, it uses the stored Mileage value or 0. Otherwise it returns the largest
        /// MileageEnd among all rows of that car id, never less than the latest row's end.
        /// </summary>
        public async Task<int> GetStartKilometresForCar()
        {
            // When the user object carries no car, the car is read by the user's CarId.
            var userCar = _userService.CurrentUser.Car ??
                          await MainConnection.GetItem<Car>(item => item.Id == _userService.CurrentUser.CarId);

            if (userCar == null)
                return 0;

            var license = userCar.LicensePlate;

            var settings = await _userService.LoadSettings();
            var mileage = settings.Mileages?.FirstOrDefault(item => item.License == license);

            // Null when no car has this plate or the car has no report rows.
            var car = await GetLastTravelReportCar(license);

            if (car == null)
            {
                var userMileage = await MainConnection.GetTable<Mileage>(x => x.License == license, recursive: true);
                return userMileage.Count > 0 ? userMileage.First().Value : 0;
            }

            var report = car != null ? await GetTravelReportByDate(car.Date, _userService.CurrentUser, true) : null;
            var changedByBackend = mileage != null && !string.Equals(mileage.ChangedBy, _userService.CurrentUser.DistrictId,
                StringComparison.CurrentCultureIgnoreCase);

            var mileageEnd = car?.MileageEnd ?? 0;
            var sql = $"SELECT * FROM travel_report_car WHERE CarId=\"{userCar.Id}\"";
            var tmpCars = await MainConnection.QueryAsync<TravelReportCar>(string.Format(sql));

            // Scans all rows of the car for the highest MileageEnd, starting from the latest row's
            // end.
            foreach(var item in tmpCars)
            {
                if (mileageEnd < item.MileageEnd)
                {
                    mileageEnd = item.MileageEnd;
                }
            }

            return mileageEnd;
        }

        /// <summary>
        /// Lists the dates of all of the user's reports, followed by every day after the last
        /// report up to today. A blank user id returns null. The result is also null unless
        /// lastDate passes IsValid, and lastDate stays DateTime.MinValue when the user has no
        /// report.
        /// </summary>
        public async Task<List<DateTime>> GetValidDatesForSingleReports(string userId = null)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                Logger.Log($"userId == null");
                return null;
            }

            var reports = await GetAllTravelReports(func: item => item.CreatingUserId == userId, withChildren: true);
            var dates = new List<DateTime>();

            var lastDate = DateTime.MinValue;

            if (reports != null && reports.Any())
            {
                foreach (var travelReport in reports)
                {
                    dates.Add(travelReport.Date);
                    lastDate = travelReport.Date;
                }
            }

            // For example, a last report on day 10 and today being day 12 adds days 11 and 12
            // after the report dates.
            var actDate = lastDate.AddDays(1).Date;

            while (actDate.IsValid() && actDate.CompareTo(DateTime.Now.Date) <= 0)
            {
                dates.Add(actDate);
                actDate = actDate.AddDays(1).Date;
            }

            return lastDate.IsValid() ? dates : null;
        }

        /// <summary>
        /// Finds the car by licence plate, then that car's rows carrying its latest Date. When
        /// several rows share that Date, the last one returned is used.
        /// </summary>
        private async Task<TravelReportCar> GetLastTravelReportCar(string license = null)
        {
            if (license == null)
            {
                throw new ArgumentException("license darf nicht null sein");
            }

            var car = await MainConnection.GetItem<Car>(item => item.LicensePlate != null && item.LicensePlate == license);

            if (car == null)
            {
                Logger.Log($"Car mit License={license} nicht vorhanden");
                return null;
            }

            var map = ((SQLiteConnection)SynchronousMainConnection).GetMapping<TravelReportCar>();
            var licenseTable = $"SELECT * FROM {map.TableName} WHERE CarId=\"{car.Id}\"";
            var maxMileageTable = $"SELECT MAX({nameof(TravelReportCar.Date)}) FROM ({licenseTable})";
            var sql = $"SELECT * FROM {map.TableName} WHERE Date=({maxMileageTable}) AND CarId=\"{car.Id}\"";

            var cars = await MainConnection.QueryAsync<TravelReportCar>(sql);

            return cars?.LastOrDefault();
        }

        /// <summary>
        /// Compares the stored report with the edited one by child Id and deletes the stored
        /// segments, cars and receipts missing from the edited lists. A null or empty edited list
        /// deletes every stored child of that kind.
        /// </summary>
        private async Task CheckAndDeleteTravelReportItems(TravelReport report)
        {
            // The stored report is loaded by id and limited to the creating user, with its
            // children.
            var dbReport = await GetTravelReportById(report.Id, report.CreatingUser);

            // A report with no stored match for its id has nothing to delete.
            if (dbReport == null) return;

            var deletedSegments = new List<TravelSegment>();
            var deletedCars = new List<TravelReportCar>();
            var deletedReceipts = new List<Receipt>();

            if (dbReport.TravelSegments != null)
            {
                foreach (var travelSegment in dbReport.TravelSegments)
                {
                    if (report.TravelSegments == null || report.TravelSegments.Count == 0 ||
                        report.TravelSegments.FirstOrDefault(item => item.Id.Equals(travelSegment.Id)) == null)
                    {
                        deletedSegments.Add(travelSegment);
                    }
                }
            }

            if (dbReport.Cars != null)
            {
                foreach (var car in dbReport.Cars)
                {
                    if (report.Cars == null || report.Cars.Count == 0 ||
                        report.Cars.FirstOrDefault(item => item.Id.Equals(car.Id)) == null)
                    {
                        deletedCars.Add(car);
                    }
                }
            }

            if (dbReport.Receipts != null)
            {
                foreach (var receipt in dbReport.Receipts)
                {
                    if (report.Receipts == null || report.Receipts.Count == 0 ||
                        report.Receipts.FirstOrDefault(item => item.Id.Equals(receipt.Id)) == null)
                    {
                        deletedReceipts.Add(receipt);
                    }
                }
            }

            await MainConnection.DeleteItems(deletedSegments);
            await MainConnection.DeleteItems(deletedCars);
            await MainConnection.DeleteItems(deletedReceipts);
        }
    }
}

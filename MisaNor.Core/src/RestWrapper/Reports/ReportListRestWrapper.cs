/*
 * Synchronizes daily travel reports between the local SQLite store and the REST backend in both
 * directions. SendItems loads the reports waiting to be sent and passes each one to SendReport.
 * SendReport posts the report, updates the mileage rows and records the sync outcome on the local
 * report. Migrate takes the server's deserialized daily_reports list and rebuilds each report
 * locally, one transaction per report. For each report it replaces the local single reports, cars,
 * segments and receipts for that user and day, then links the report to a monthly report. Reports
 * that import successfully are written together after the loop.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.RestWrapper.Reports
{
    [Endpoint("dailyreports")]
    [Name("Berichte")]
    public class ReportListRestWrapper : BaseRestWrapper<TravelReport>
    {
        /// <summary>
        /// Filled from the "daily_reports" JSON key. Migrate enumerates this list directly, so it
        /// must be set before Migrate is called.
        /// </summary>
        [JsonProperty("daily_reports")]
        public List<TravelReportRestWrapper> TravelReportRestWrappers { get; set; }

        /// <summary>
        /// Sends the reports one at a time and stops at the first failure. With three reports where
        /// the second fails, progress shows 1/3 and 2/3, the third is never sent, and the method
        /// returns false. An empty list returns true without sending anything.
        /// </summary>
        public override async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            var success = true;
            // TryResolve lets a missing service registration end the sync with false instead of
            // throwing.
            if (!Mvx.IoCProvider.TryResolve<ITravelReportService>(out var reportService))
            {
                Logger.Log("ITravelReportService kann nicht aus Mvx aufgelöst werden.", Severity.Error);
                return false;
            }
            var reports = await reportService.GetAllReportsToSync();

            int index = 0;
            int count = reports.Count;
            foreach (var travelReport in reports)
            {
                // The index is incremented before the notification is sent, so the first report
                // reports progress 1, not 0.
                synchronizationService.SendProgressNotification<ReportListRestWrapper>(new SynchronizationEventArgs("Reiseberichte", ++index, count));
                success = await SendReport(travelReport, connection);
                if(!success)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each server report gets its own transaction. A failing report is rolled back, sets the
        /// result to false and is left out of the final write, while the remaining reports still
        /// import. Step order matters. HandleSingleReports builds the TravelReport that HandleId
        /// and HandleMonthlyReport then enrich, and the child handlers delete the local rows for
        /// the day before writing the server's rows.
        /// </summary>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt", Severity.Debug);
            var success = true;
            var totalWatch = Prinonor.Common.Debugging.Stopwatch.StartNew();
            var reports = new List<TravelReport>();
            // Progress numbering starts at the value GetFirstStep derives from pageNumber, so
            // consecutive pages continue one count.
            int step = this.GetFirstStep(pageNumber);
            foreach (var travelReportRestWrapper in TravelReportRestWrappers)
            {
                try
                {
                    // The transaction covers every delete and write made by the handlers below, so
                    // a failure part way through leaves the day's local rows as they were.
                    await connection.BeginTransaction();
                    var report = await HandleSingleReports(travelReportRestWrapper, connection);
                    report = await HandleId(report, travelReportRestWrapper, connection);
                    report = await HandleMonthlyReport(report, connection);
                    await HandleReportCars(travelReportRestWrapper, connection);
                    await HandleReportSegments(travelReportRestWrapper, connection);
                    await HandleReportReceipt(travelReportRestWrapper, connection);

                    reports.Add(report);
                    await connection.Commit();
                    // The step advances only after a commit, so progress counts successful reports
                    // against GetActResultCount.
                    synchronizationService.SendProgressNotification<TravelReport>(new SynchronizationEventArgs("Reiseberichte", ++step, this.GetActResultCount()));
                }
                catch (Exception e)
                {
                    success = false;
                    await connection.Rollback();
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    continue;
                }
            }
            // The collected reports are written after the loop, outside the per-report
            // transactions.
            await connection.UpdateItems(reports, false, false, true);
            totalWatch.Log();
            return success;
        }

        /// <summary>
        /// Takes the Id of a local report with the same creator and day, or null when none exists.
        /// The day is normalized to local midnight and then converted to UTC. For example, a value
        /// at 14:30 becomes 00:00 local, which is 23:00 UTC of the previous day in a zone one hour
        /// ahead of UTC. Stored report dates must use the same form to match.
        /// </summary>
        private async Task<TravelReport> HandleId(TravelReport report, TravelReportRestWrapper travelReportRestWrapper, SQLiteAsyncConnection connection)
        {
            var date = travelReportRestWrapper.Date.Date.ToUniversalTime();
            var localReport = await connection.GetItem<TravelReport>(item => (item.CreatingUserId == travelReportRestWrapper.CreatingUserId && item.Date == date), false); 
            report.Id = localReport?.Id;
            return report;
        }

        /// <summary>
        /// Links the report to the monthly report for its user and month, creating and saving a new
        /// one when the service finds none. Both branches set the object and its Id. Any exception
        /// here, including from resolving the service, reaches Migrate's catch and rolls back this
        /// report.
        /// </summary>
        private async Task<TravelReport> HandleMonthlyReport(TravelReport travelReport, SQLiteAsyncConnection connection)
        {
            var monthlyReportService = Mvx.IoCProvider.Resolve<IMonthlyReportService>();
            var monthlyReport = await monthlyReportService.GetCurrentMonthlyReport(travelReport.Date, travelReport.CreatingUserId);
            if (monthlyReport == null)
            {
                // A new monthly report is dated on day 1 of the report's month at midnight. For
                // example, a report on the 17th at 09:00 gives day 1 of the same month and year at
                // 00:00.
                monthlyReport = new MonthlyReport()
                {
                    Date = new DateTime(travelReport.Date.Year, travelReport.Date.Month, 1),
                    Month = DateTimeToMonthConverter.GetMonthForDateTime(travelReport.Date),
                    Year = travelReport.Date.Year,
                    User = travelReport.CreatingUser,
                    UserId = travelReport.CreatingUserId
                };
                // The saved instance returned by the service is used, so MonthlyReportId takes its
                // Id.
                monthlyReport = await monthlyReportService.SaveMonthlyReport(monthlyReport);
                travelReport.MonthlyReport = monthlyReport;
                travelReport.MonthlyReportId = monthlyReport.Id;
            }
            else
            {
                travelReport.MonthlyReport = monthlyReport;
                travelReport.MonthlyReportId = monthlyReport.Id; ;
            }
            return travelReport;
        }

        /// <summary>
        /// Out-of-band reports leave the local cars for the day untouched.
        /// </summary>
        private async Task HandleReportCars(TravelReportRestWrapper travelReportRestWrapper, SQLiteAsyncConnection connection)
        {
            if (travelReportRestWrapper.OutOfBands)
                return;

            var date = travelReportRestWrapper.Date.Date;
            // The cars for the day are replaced: every local car row for this user and day is
            // deleted, then the server's list is written. A null Cars list therefore clears the
            // day.
            var localTravelCars = await connection.GetTable<TravelReportCar>(item => (item.Date == date && item.UserId == travelReportRestWrapper.CreatingUserId), false);
            if (localTravelCars.Any())
            {
                await connection.DeleteItems(localTravelCars);
            }

            if (travelReportRestWrapper.Cars == null)
                return;

            foreach (var travelReportCar in travelReportRestWrapper.Cars)
            {
                // The same user lookup runs for each car and gives the same result each time. It
                // matches the User whose DistrictId equals the report's CreatingUserId.
                var user = await connection.GetItem<User>(item => item.DistrictId == travelReportRestWrapper.CreatingUserId, false);
                // A Car whose plate equals the server plate is preferred. Rows with a null plate
                // are excluded, so a null server plate never matches here.
                var localCar = await connection.GetItem<Car>(item => (item.LicensePlate != null && item.LicensePlate == travelReportCar.LicenseFromMw), false);
                // When no User has DistrictId equal to CreatingUserId, there is no assigned car
                // to fall back on.
                var userCar = user == null ? null : await connection.GetItem<Car>(item => item.Id == user.CarId, false);
                localCar = localCar ?? userCar;

                // A new Car is created unless a car with exactly the server plate was found. For
                // example, if the server sends plate "A", no car has "A", and the user's assigned
                // car has "B", the fallback fails the plate check and a new car "A" is created. If
                // the server plate is null and the user's car also has a null plate, the plates
                // compare equal and the assigned car is linked.
                if (localCar == null || localCar.LicensePlate != travelReportCar.LicenseFromMw)
                {
                    travelReportCar.Car = new Car
                    {
                        IsPrivateCar = travelReportCar.IsPrivateFromMw,
                        IsRentedCar = travelReportCar.IsRentedFromMw,
                        LicensePlate = travelReportCar.LicenseFromMw,
                        Insurance = CarInsuranceTypeHelper.StringToType(travelReportCar.InsuranceType)
                    };
                    // The new Car is written before CarId is read from it, so the link points at
                    // the stored row.
                    await connection.UpdateItem(travelReportCar.Car);
                    travelReportCar.CarId = travelReportCar.Car.Id;
                    // The stored Date here is the unconverted day, the same value the lookup
                    // above compares against.
                    travelReportCar.Date = travelReportRestWrapper.Date.Date;
                    travelReportCar.User = user;
                    // UserId is null when no matching User exists, in this branch and the one
                    // below.
                    travelReportCar.UserId = user?.DistrictId;
                }
                else
                {
                    travelReportCar.Date = travelReportRestWrapper.Date.Date;
                    //Wenn der Fahrer ein anderes Auto fährt tritt dieser Fall ein
                    travelReportCar.Car = localCar;
                    travelReportCar.CarId = localCar?.Id;
                    travelReportCar.User = user;
                    travelReportCar.UserId = user?.DistrictId;
                }
            }
            // All server cars are written, both those linked to new cars and those linked to
            // existing ones.
            await connection.UpdateItems(travelReportRestWrapper.Cars);
        }

        /// <summary>
        /// Works like HandleReportCars. The day's segments for the creator are deleted and replaced
        /// by the server's list, so a null list leaves the day without segments. Out-of-band
        /// reports skip all of this.
        /// </summary>
        private async Task HandleReportSegments(TravelReportRestWrapper travelReportRestWrapper, SQLiteAsyncConnection connection)
        {
            if (travelReportRestWrapper.OutOfBands)
                return;

            // The query narrows by user only. Matching on the day uses Date.Date in memory, so
            // rows stored with any time on that day are removed.
            var localSegments = await connection.GetTable<TravelSegment>(item => item.UserId == travelReportRestWrapper.CreatingUserId, false);
            localSegments = localSegments.Where(item => item.Date.Date.Equals(travelReportRestWrapper.Date.Date)).ToList();
            if (localSegments.Any())
            {
                await connection.DeleteItems(localSegments);
            }

            if (travelReportRestWrapper.TravelSegments == null)
                return;

            foreach (var travelSegment in travelReportRestWrapper.TravelSegments)
            {
                var user = await connection.GetItem<User>(item => item.DistrictId == travelReportRestWrapper.CreatingUserId, false);
                travelSegment.UserId = user?.DistrictId;
                travelSegment.User = user;
                // Each segment is stamped with the report's day at midnight, the same value the
                // delete filter compares against on the next import.
                travelSegment.Date = travelReportRestWrapper.Date.Date;
            }
            await connection.UpdateItems(travelReportRestWrapper.TravelSegments);
        }

        /// <summary>
        /// Uses the same replace pattern for receipts. Local receipts for the creator and day are
        /// deleted, then the server's receipts are written with the user and day set.
        /// </summary>
        private async Task HandleReportReceipt(TravelReportRestWrapper travelReportRestWrapper, SQLiteAsyncConnection connection)
        {
            if (travelReportRestWrapper.OutOfBands)
                return;

            var localReceipts = await connection.GetTable<Receipt>(item => item.UserId == travelReportRestWrapper.CreatingUserId, false);
            localReceipts = localReceipts.Where(item => item.Date.Date.Equals(travelReportRestWrapper.Date.Date)).ToList();
            if (localReceipts.Any())
            {
                await connection.DeleteItems(localReceipts);
            }

            if (travelReportRestWrapper.Receipts == null)
                return;

            foreach (var receipt in travelReportRestWrapper.Receipts)
            {
                var user = await connection.GetItem<User>(item => item.DistrictId == travelReportRestWrapper.CreatingUserId, false);
                receipt.UserId = user?.DistrictId;
                receipt.User = user;
                receipt.Date = travelReportRestWrapper.Date.Date;
            }
            await connection.UpdateItems(travelReportRestWrapper.Receipts);
        }

        /// <summary>
        /// Builds the TravelReport from the wrapper and rebuilds its single reports. When the
        /// wrapper has no single-report list, the copy is returned and the local single reports for
        /// the day are kept. Otherwise the old rows are deleted, and each entry becomes one of
        /// three report types chosen by its Type string. Entries with a null Type are skipped.
        /// Unknown types are logged and skipped.
        /// </summary>
        private async Task<TravelReport> HandleSingleReports(TravelReportRestWrapper travelReportRestWrapper, SQLiteAsyncConnection connection)
        {
            var report = travelReportRestWrapper.Copy<TravelReport>();
            if (travelReportRestWrapper.SingleReportRestWrappers == null)
                return report;

            report.Reports = new List<SingleReport>();
            var user = await connection.GetItem<User>(item => item.DistrictId == travelReportRestWrapper.CreatingUserId, false);
            var userId = user?.DistrictId;

            // Old rows are deleted before the new ones are written, and both happen inside
            // Migrate's transaction.
            await HandleAndRemoveOldSingleReports(travelReportRestWrapper, connection);

            foreach (var singleReportRestWrapper in travelReportRestWrapper.SingleReportRestWrappers)
            {
                if (singleReportRestWrapper.Type == null)
                    continue;

                SingleReport singleReport = null;
                // The customer is looked up for every entry and is null when no row has that Id.
                // Only the customer and interest types use it.
                var customer = await connection.GetItem<Customer>(item => item.Id == singleReportRestWrapper.CustomerId, false);
                // The match is exact and case-sensitive, so a Type such as "customercontactreport"
                // falls through to default.
                switch (singleReportRestWrapper.Type)
                {
                    case "CustomerContactReport":
                        var order = await connection.GetItem<Order>(item => item.Id == singleReportRestWrapper.OrderId, false);
                        singleReport = new CustomerContactReport
                        {
                            User = user,
                            UserId = userId,
                            Order = order,
                            OrderId = singleReportRestWrapper.OrderId,
                            Address = singleReportRestWrapper.Address,
                            Annotation = singleReportRestWrapper.Annotation,
                            CustomerId = singleReportRestWrapper.CustomerId,
                            Customer = customer,
                            IndexInTravelReport = singleReportRestWrapper.SortIndex,
                            CustomerContactReportType = CustomerContactReportTypeExtensions.StringToType(singleReportRestWrapper.CustomerContactReportType),
                            Notes = singleReportRestWrapper.Notes,
                            RouteAnnotation = singleReportRestWrapper.RouteAnnotation,
                            Date = report.Date, //Muss gesetzt werden, da der Report nicht von der Wrapperklasse beinhaltet.
                            IsSendInOtherTravelReport = singleReportRestWrapper.OutOfBand,
                            SendDate = singleReportRestWrapper.SendDate
                        };
                        break;
                    case "InternalContactReport":
                        singleReport = new InternalContactReport
                        {
                            Notes = singleReportRestWrapper.Notes,
                            Address = singleReportRestWrapper.Address,
                            Annotation = singleReportRestWrapper.Annotation,
                            RouteAnnotation = singleReportRestWrapper.RouteAnnotation,
                            IndexInTravelReport = singleReportRestWrapper.SortIndex,
                            Date = report.Date, //Muss gesetzt werden, da der Report nicht von der Wrapperklasse beinhaltet.
                            User = user,
                            UserId = userId,
                            IsSendInOtherTravelReport = singleReportRestWrapper.OutOfBand,
                            SendDate = singleReportRestWrapper.SendDate
                        };
                        break;
                    case "InterestReport":
                        singleReport = new InterestReport
                        {
                            User = user,
                            UserId = userId,
                            Notes = singleReportRestWrapper.Notes,
                            Annotation = singleReportRestWrapper.Annotation,
                            Date = report.Date, //Muss gesetzt werden, da der Report nicht von der Wrapperklasse beinhaltet.
                            IndexInTravelReport = singleReportRestWrapper.SortIndex,
                            ReportWithVisit = singleReportRestWrapper.ReportWithVisit,
                            CustomerId = singleReportRestWrapper.CustomerId,
                            Customer = customer,
                            InterestedPersonId = singleReportRestWrapper.InterestedPersonId,
                            RouteAnnotation = singleReportRestWrapper.RouteAnnotation,
                            IsSendInOtherTravelReport = singleReportRestWrapper.OutOfBand,
                            SendDate = singleReportRestWrapper.SendDate
                        };
                        break;
                    default:
                        Logger.Log("Type = " + singleReportRestWrapper.Type, Severity.Warning);
                        break;
                }
                if (singleReport != null)
                    report.Reports.Add(singleReport);
                singleReport = null;
            }

            // Persists the built reports. For the two contact types, the Location is written
            // first, then the Address with its LocationId, then the report with its AddressId, so
            // each foreign key is set before the row that refers to it is written. InterestReport
            // has no address step.
            foreach (var singleReport in report.Reports)
            {
                var ccr = singleReport as CustomerContactReport;
                var icr = singleReport as InternalContactReport;
                var ir = singleReport as InterestReport;

                if (ccr != null)
                {
                    if (ccr.Address != null)
                    {
                        if (ccr.Address.Location != null)
                        {
                            await connection.UpdateItem(ccr.Address.Location, false, false, false);
                            ccr.Address.LocationId = ccr.Address.Location.Id;
                        }
                        await connection.UpdateItem(ccr.Address, false, false, false);
                        ccr.AddressId = ccr.Address.Id;
                    }
                    await connection.UpdateItem(ccr);
                }

                if (icr != null)
                {
                    if (icr.Address != null)
                    {
                        if (icr.Address.Location != null)
                        {
                            await connection.UpdateItem(icr.Address.Location, false, false, false);
                            icr.Address.LocationId = icr.Address.Location.Id;
                        }
                        await connection.UpdateItem(icr.Address, false, false, false);
                        icr.AddressId = icr.Address.Id;
                    }
                    await connection.UpdateItem(icr);
                }

                if (ir != null)
                {
                    await connection.UpdateItem(ir);
                }
            }

            return report;
        }

        /// <summary>
        /// Deletes the creator's local reports of all three single-report types for the report's
        /// day. Each table is filtered by user in the query and by Date.Date in memory.
        /// </summary>
        private async Task HandleAndRemoveOldSingleReports(TravelReportRestWrapper travelReportRestWrapper, SQLiteAsyncConnection connection)
        {
            var localContactReports = await connection.GetTable<CustomerContactReport>(item => item.UserId == travelReportRestWrapper.CreatingUserId, false);
            localContactReports = localContactReports.Where(item => item.Date.Date.Equals(travelReportRestWrapper.Date.Date)).ToList();
            var localInterestedReports = await connection.GetTable<InterestReport>(item => item.UserId == travelReportRestWrapper.CreatingUserId, false);
            localInterestedReports = localInterestedReports.Where(item => item.Date.Date.Equals(travelReportRestWrapper.Date.Date)).ToList();
            var localInternalReports = await connection.GetTable<InternalContactReport>(item => item.UserId == travelReportRestWrapper.CreatingUserId, false);
            localInternalReports = localInternalReports.Where(item => item.Date.Date.Equals(travelReportRestWrapper.Date.Date)).ToList();

            if (localContactReports.Any())
                await connection.DeleteItems(localContactReports);

            if (localInterestedReports.Any())
                await connection.DeleteItems(localInterestedReports);

            if (localInternalReports.Any())
                await connection.DeleteItems(localInternalReports);
        }

        /// <summary>
        /// Returns true only if the post, the mileage update and the local status change all
        /// succeed. The local report is written back in every case that reaches the final update,
        /// carrying either Ok status or the recorded SyncError.
        /// </summary>
        private async Task<bool> SendReport(TravelReport report, SQLiteAsyncConnection connection)
        {
            var success = true;
            string json = null;
            
            // Copies the local car values into the FromMw fields so the serialized payload carries
            // them. These are the same fields Migrate reads when it imports cars.
            if (report.Cars != null && report.Cars.Any())
            {
                foreach (var travelReportCar in report.Cars)
                {
                    travelReportCar.LicenseFromMw = travelReportCar.License;
                    travelReportCar.IsPrivateFromMw = travelReportCar.PrivateCar;
                    travelReportCar.IsRentedFromMw = travelReportCar.RentedCar;
                }
            }
            try
            {
                Logger.Log($"Sende Reisebericht: {report.Id}");
                var userService = Mvx.IoCProvider.Resolve<IUserService>();
                var url = GlobalConstants.BaseUrl + "/" + GlobalConstants.IndexName;
                var restService = RestClientCreationService.GetRestService<IRestSyncService<TravelReport>>(url);
                // An empty or whitespace token throws here. The general catch records the message
                // as SyncError, and the method returns false.
                var token = await userService.GetAccessToken();
                if (string.IsNullOrWhiteSpace(token))
                    throw new Exception("Der AccessToken ist nicht definiert.");

                // For a token abc, the header value becomes: Accesstoken token="abc".
                var accessToken = $"Accesstoken token=\"{token}\"";
                json = JsonConvert.SerializeObject(report, Formatting.Indented);
                Logger.Log(json);
                await restService.SendPostRequestWithResult("dailyreports", accessToken, report);
                // Mileages are updated only after the post succeeds. An exception here also lands
                // in the general catch and marks the report failed.
                await UpdateMileages(report, connection);
                // Ok is set only on success. The failure paths set SyncError and leave SyncStatus
                // as it was.
                report.SyncStatus = SynchronizationStatus.Ok;
                report.SyncError = null;
            }
            catch (ApiException e)
            {
                success = false;
                // The error body is expected to be a BackendErrorResponse. If it is not, the
                // exception message is recorded instead.
                BackendErrorResponse error = null;
                try
                {
                    if (!string.IsNullOrWhiteSpace(e.Content))
                        error = JsonConvert.DeserializeObject<BackendErrorResponse>(e.Content);
                }
                catch (JsonException)
                {
                    error = null;
                }

                // SyncError takes the backend ErrorCode when the body parses and carries one. If
                // the body is empty, is not valid JSON, or has no code, the exception message is
                // used instead.
                report.SyncError = error?.ErrorCode ?? e.Message;
                Logger.Log("ErrorMessage=" + (error?.ErrorMessage ?? e.Message), Severity.Error);
                Logger.Log("ErrorCode=" + error?.ErrorCode, Severity.Error);
                if (error?.ErrorFields != null)
                {
                    foreach (var errorField in error.ErrorFields)
                    {
                        Logger.Log("Errorfield " + errorField, Severity.Error);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log($"report={report.Id}", Severity.Error);
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                report.SyncError = e.Message;
                success = false;
            }
            // This write is outside the try blocks, so an exception here propagates to SendItems.
            await connection.UpdateItem(report);
            if (!success)
            {
                json.ForAll();
            }

            return success;
        }

        /// <summary>
        /// Sets each car's mileage for its licence plate to that car's end mileage, creating
        /// missing Mileage rows, then writes the whole table back. If two cars share a plate, the
        /// second finds the row added or updated for the first and overwrites it, so the later
        /// car's value wins.
        /// </summary>
        private async Task UpdateMileages(TravelReport report, SQLiteAsyncConnection connection)
        {
            if (report.Cars == null)
            {
                // When the report has no cars attached, they are loaded by exact Date equality and
                // the creator's id, not by day as Migrate filters.
                report.Cars = await connection.GetTable<TravelReportCar>(item => (item.Date == report.Date && item.UserId == report.CreatingUserId), false);
            }

            var userService = Mvx.IoCProvider.Resolve<IUserService>();
            var mileages = await connection.GetTable<Mileage>();
            foreach (var travelReportCar in report.Cars)
            {
                // The attached Car is preferred. Otherwise the car is looked up by CarId, and
                // entries with neither are logged and skipped.
                var car = travelReportCar.Car ?? await connection.GetItem<Car>(item => item.Id == travelReportCar.CarId, false);
                if(car == null)
                {
                    Logger.Log("car == null", Severity.Warning);
                    continue;
                }
                var mileage = mileages.FirstOrDefault(item => item.License == car.LicensePlate);
                var newMileage = mileage == null;
                if (newMileage)
                    mileage = new Mileage { License = car.LicensePlate };

                mileage.Value = travelReportCar.MileageEnd;
                // ChangedBy records the currently logged-in user, not the report's creator.
                mileage.ChangedBy = userService.CurrentUser.DistrictId;
                if (newMileage)
                {
                    mileages.Add(mileage);
                }
            }
            await connection.UpdateItems(mileages);
        }
    }
}

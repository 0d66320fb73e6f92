/*
 * Stores, loads, orders and deletes the three kinds of single report (customer contact, internal
 * contact and interest reports) in the local SQLite database, and turns them into display wrappers
 * for travel-report and management screens. A report is first placed in the shared CurrentReport
 * slot by SetCurrentReport, then written by one of the save methods through SaveReport. SaveReport
 * recomputes the out-of-band flag against the user's travel reports, checks write permission,
 * assigns the report's position within its day, saves related address or person rows and clears
 * CurrentReport. Reads either use typed table queries followed by LoadAdditionalData, which fills
 * in addresses, orders, users and persons, or use hand-written SQL joins that build lightweight
 * objects for the management list. A customer deletion arriving through the messenger also removes
 * that customer's contact and interest reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;
using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Reports;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Wrapper.Reports.Management;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SQLite;
using Stopwatch = Prinonor.Common.Debugging.Stopwatch;

namespace MisaNor.Core.Services.Reports
{
    public class SingleReportService : DatabaseAware, ISingleReportService
    {
        /// <summary>
        /// Shared slot between SetCurrentReport and the save methods. The save methods read and
        /// cast it, and SaveReport sets it back to null after every completed save. A caller must
        /// therefore set it again before the next save, and two screens using this service at the
        /// same time would overwrite each other's report.
        /// </summary>
        public ISingleReport CurrentReport { get; set; }

        private readonly ITravelReportService _travelReportService;
        private readonly IInterestedPersonService _interestedPersonService;
        private readonly IUserService _userService;
        private readonly ISynchronizationService _synchronizationService;
        private readonly ICustomerService _customerService;

        /// <summary>
        /// Held for the lifetime of the service so the customer-deleted subscription made in the
        /// constructor stays active; OnCustomerDeleted is the handler it keeps alive.
        /// </summary>
        private MvxSubscriptionToken _token;

        public SingleReportService(IDatabaseConnectionService connectionService, 
            ITravelReportService travelReportService, 
            IInterestedPersonService interestedPersonService, 
            IUserService userService,
            ISynchronizationService synchronizationService,
            ICustomerService customerService,
            IMvxMessenger messenger)
            : base(connectionService)
        {
            _travelReportService = travelReportService;
            _interestedPersonService = interestedPersonService;
            _userService = userService;
            _synchronizationService = synchronizationService;
            _customerService = customerService;

            //Subscription tokens are strongly recommended to be kept so that you can explicitly Unsubscribe()     
            _token = messenger.Subscribe<ItemDeleted<Customer>>(OnCustomerDeleted);
        }

        /// <summary>
        /// Loads every row of table T whose Id equals id and keeps it only when exactly one row
        /// matches. Zero rows or several rows set CurrentReport to null (default(T) for a class
        /// type), so a later save then logs a warning and returns false instead of writing
        /// anything.
        /// </summary>
        public async Task SetCurrentReport<T>(int? id) where T : SingleReport, new()
        {
            var reports = await MainConnection.Table<T>().Where(t => t.Id == id).ToListAsync();
            CurrentReport = reports != null && reports.Count == 1 ? reports[0] : default(T);
        }

        /// <summary>
        /// If the report is a customer contact report with a stored order, the order's ContractDate is
        /// first moved to the report date and the order is marked for sync. After that the report
        /// itself is saved.
        /// </summary>
        public async Task<bool> SaveCustomerContactDateAndAdjustOrder<T>() where T : SingleReport
        {
            // Without a current report there is nothing to save; the method logs a warning and
            // returns false, and no order is touched.
            if (CurrentReport == null)
            {
                Logger.Log("CurrentReport == null", Severity.Warn, nameof(SaveCustomerContactDateAndAdjustOrder));
                return false;
            }

            // The cast fails when CurrentReport holds a different report type than the caller
            // expects, for example an InterestReport passed with T = CustomerContactReport. In
            // that case nothing is written.
            var report = CurrentReport as T;

            if (report == null)
            {
                Logger.Log($"Cannot cast CurrentReport ({CurrentReport.GetType()}) to type {typeof(T)}", Severity.Warn, nameof(SaveCustomerContactDateAndAdjustOrder));
                return false;
            }

            // Only customer contact reports can carry an OrderId. For the other report types this
            // block is skipped and the method behaves like a plain SaveReport call without the
            // timestamp handling of SaveCurrentReport.
            var ccr = report as CustomerContactReport;
            if (ccr != null && !string.IsNullOrWhiteSpace(ccr.OrderId))
            {
                // The order service is resolved from the IoC container at call time rather than
                // through the constructor. The order it returns is looked up by the report's
                // OrderId string.
                var orderService = Mvx.IoCProvider.Resolve<IOrderService>();
                var order = await orderService.GetOrderForOrderId(ccr.OrderId);

                // The order is only updated and marked for sync when it is still stored and the
                // date has really changed, so no needless sync traffic is created.
                if (order != null && order.ContractDate != report.Date)
                {
                    order.ContractDate = report.Date;
                    _synchronizationService.MarkForUpdate(order);
                    await MainConnection.UpdateItem(order);
                }
            }

            // The order is written before the report, so a failure inside SaveReport (for example
            // the UnauthorizedAccessException from its permission check) leaves the order already
            // moved to the new date. A null result, which SaveReport only returns for a null
            // report, counts as false because a comparison between null and 0 is false.
            var result = await SaveReport(report);
            return result > 0;
        }

        public async Task<bool> SaveCurrentReport<T>() where T : SingleReport
        {
            if (CurrentReport == null)
            {
                Logger.Log("CurrentReport == null", Severity.Warn, nameof(SaveCurrentReport));
                return false;
            }

            var report = CurrentReport as T;
            if (report == null)
            {
                Logger.Log($"Cannot cast CurrentReport ({CurrentReport.GetType()}) to type {typeof(T)}", Severity.Warn, nameof(SaveCurrentReport));
                return false;
            }

            // Keeps the first creation time once it is valid and refreshes only the update time on
            // each save. SaveReport repeats the same steps, so the timestamps are also kept
            // correct for callers that call SaveReport directly.
            if (!report.CreationDateTime.IsValid())
            {
                report.CreationDateTime = DateTime.UtcNow;
            }
            report.UpdateDateTime = DateTime.UtcNow;

            // SaveReport returns a value whenever the report is not null, so in practice the
            // report is written a second time here. The second pass runs the same out-of-band
            // update and type-specific writes again, and its returned id decides the result. A
            // report whose id stays 0 or null yields false.
            var result = await SaveReport(report);
            if (result.HasValue)
            {
                result = await SaveReport(report);
            }

            return result > 0;
        }

        /// <summary>
        /// Decides whether a report counts as out of band, meaning it is attached to another travel
        /// report than the one for its own day. Callers may pass in travel reports they already
        /// loaded, which skips the two database lookups. The method only changes the report object
        /// in memory; callers such as SaveReport do the writing.
        /// </summary>
        public async Task UpdateOutOfBandState(SingleReport report,
                                               TravelReport optionalFirstInsertedTravelReport = null,
                                               TravelReport optionalLastOkTravelReport = null)
        {
            if (report == null)
                return;

            // The earliest travel report of the report's user that is still only inserted locally
            // (not yet synced) is the lower edge of the open days. The latest synced one is the
            // last closed day. Both lookups skip child rows.
            var firstInsertedTravelReport = optionalFirstInsertedTravelReport ??
                                            await _travelReportService.GetFirstTravelReportOfState(SynchronizationStatus.Inserted, report.User, withChildren:false);
            var lastOkTravelReport        = optionalLastOkTravelReport ??
                                            await _travelReportService.GetLastTravelReportOfState(SynchronizationStatus.Ok, report.User, withChildren:false);

            if (firstInsertedTravelReport != null)
            {
                // Example: the earliest unsynced travel report is on day 7. A report on day 5 lies
                // before it and is marked out of band. A report on day 7 or later stays in band
                // and gets its SendDate cleared. The values are compared as full DateTime values,
                // including the time of day.
                if (report.Date < firstInsertedTravelReport.Date)
                {
                    report.IsSendInOtherTravelReport = true;
                }
                else
                {
                    report.IsSendInOtherTravelReport = false;
                    report.SendDate = new DateTime();
                }
            }
            else if (lastOkTravelReport != null)
            {
                // Applies only when no unsynced travel report exists. Here the comparison includes
                // the boundary: a report on the same day as the last synced travel report (equal
                // DateTime) also counts as out of band, because that day's travel report has
                // already been synced without it.
                if (report.Date <= lastOkTravelReport.Date)
                {
                    report.IsSendInOtherTravelReport = true;
                }
                else
                {
                    report.IsSendInOtherTravelReport = false;
                    report.SendDate = new DateTime();
                }
            }
            else
            {
                // With no travel reports in either state, every report is in band and any previous
                // SendDate is reset to the DateTime default value.
                report.IsSendInOtherTravelReport = false;
                report.SendDate = new DateTime();
            }
        }

        /// <summary>
        /// Central write path used by every save, reorder and convert method here. The steps run in
        /// this order: out-of-band state (unless ignoreDate is set), write-permission check, day
        /// index, timestamps, type-specific rows and finally clearing CurrentReport. It returns the
        /// report's Id after the writes, or null only for a null report.
        /// </summary>
        public async Task<int?> SaveReport(SingleReport report, bool ignoreDate = false)
        {
            if (report == null)
                return null;

            // ignoreDate is set by ReorderSingleReport, so renumbering only changes positions and
            // never moves a report in or out of band.
            if (!ignoreDate)
                await UpdateOutOfBandState(report);

            // The check uses the report's UserId (a district id). It throws
            // UnauthorizedAccessException with a logged German message before anything has been
            // written, and in that case CurrentReport stays set.
            if (!_userService.UserCanWriteUserData(report.UserId))
            {
                var message = $"Benutzer [Id={_userService.GetCorrectUser().DistrictId}] versucht Bericht [Id={report.Id}] von Benutzer [Id={report.UserId}] zu ändern.";
                Logger.Log(message, Severity.Error, nameof(SaveReport));
                throw new UnauthorizedAccessException(message);
            }

            // Only reports without a position (0 or below) get one. The new position is placed
            // after the highest index among the in-band reports already stored for the same day
            // and user. Positive indexes, such as those assigned by ReorderSingleReport, are kept
            // as they are.
            if (report.IndexInTravelReport <= 0)
            {
                report.IndexInTravelReport = await GetNextIndexForSingleReport(report.Date, report.User);
            }

            if (!report.CreationDateTime.IsValid())
            {
                report.CreationDateTime = DateTime.UtcNow;
            }
            report.UpdateDateTime = DateTime.UtcNow;

            // At most one of these three casts succeeds for a given report, so exactly one of the
            // following blocks runs for the three known subtypes. Any other SingleReport subtype
            // gets timestamps and an index here, but no row of its own is written.
            var customerContactReport = report as CustomerContactReport;
            var interestReport = report as InterestReport;
            var internalContactReport = report as InternalContactReport;

            if (customerContactReport != null)
            {
                // At most one stored contact report should exist per order. If another row already
                // has the same non-null OrderId, this report takes over that row's Id, so the
                // update overwrites it instead of adding a second contact report for the order.
                var existingReport = customerContactReport.OrderId != null
                                        ? await MainConnection.GetItem<CustomerContactReport>(item => item.OrderId != null && item.OrderId == customerContactReport.OrderId)
                                        : null;
                if (existingReport?.OrderId != null)
                {
                    Logger.Log($"ACHTUNG! Zu diesem Auftrag [{customerContactReport.OrderId}] gibt es schon einen Kontaktbericht. Dieser wird überschrieben.", Severity.Warn, nameof(SaveReport));
                    customerContactReport.Id = existingReport.Id;
                }

                // Location, then Address, then the report: each parent row is written after the
                // row it points to. AddressId is copied from Address.Id after the address write,
                // which lets a newly inserted address hand its id to the report. Address and its
                // Location must be non-null at this point.
                await MainConnection.UpdateItem(customerContactReport.Address.Location, true);
                await MainConnection.UpdateItem(customerContactReport.Address, true);
                customerContactReport.AddressId = customerContactReport.Address.Id;

                await MainConnection.UpdateItem(customerContactReport);
            }

            if (interestReport != null)
            {
                var service = Mvx.IoCProvider.Resolve<IInterestedPersonService>();
                // The interested person is saved first, and the id it returns becomes the report's
                // foreign key before the report row itself is written.
                var id = await service.SaveInterestedPerson(interestReport.InterestedPerson);

                interestReport.InterestedPersonId = id;
                await MainConnection.UpdateItem(interestReport);
            }

            if (internalContactReport != null)
            {
                // Same order as for customer contact reports: location, address, copy of the
                // address id, then the report row.
                await MainConnection.UpdateItem(internalContactReport.Address.Location, true);
                await MainConnection.UpdateItem(internalContactReport.Address, true);
                internalContactReport.AddressId = internalContactReport.Address.Id;
                await MainConnection.UpdateItem(internalContactReport);
            }

            // Clearing the slot happens after every completed save, including saves of reports
            // that were never the CurrentReport, such as those written during reordering or
            // conversion.
            CurrentReport = null;
            return report.Id;
        }

        
        /// <summary>
        /// Collects the user's reports of all three types into one list in the order internal,
        /// customer contact, interest. With onlyMyData set, GetAllReportsByType filters by the
        /// current user's district id first and uses the passed user only when no current user is
        /// set.
        /// </summary>
        public async Task<IEnumerable<SingleReport>> GetAllSingleReports(User user = null)
        {
            var singleReports = new List<SingleReport>();

            var internalContactReports = await GetAllReportsByType<InternalContactReport>(user, true);
            var customerContactReports = await GetAllReportsByType<CustomerContactReport>(user, true);
            var interestReports        = await GetAllReportsByType<InterestReport>(user, true);

            singleReports.AddRange(internalContactReports);
            singleReports.AddRange(customerContactReports);
            singleReports.AddRange(interestReports);


            return singleReports;
        }

        /// <summary>
        /// Numbers the wrappers 1, 2, 3 ... in the order they appear in the collection, so the UI
        /// shows the new order right away. It then persists the same order through
        /// ReorderSingleReport. An empty or null collection returns false and changes nothing.
        /// </summary>
        public async Task<bool> ReorderSingleReportWrappers(ObservableCollection<SingleReportWrapper> wrappers, User user = null)
        {
            if (wrappers == null || wrappers.Count == 0)
                return false;

            var reports  = new List<SingleReport>();
            var index = 1;

            foreach (var singleReportWrapper in wrappers)
            {
                singleReportWrapper.Index = index++;
                reports.Add(singleReportWrapper.Report);
            }

            return await ReorderSingleReport(reports, user);
        }

        /// <summary>
        /// Renumbers the given reports 1..n in list order and saves each one with ignoreDate, so
        /// only positions change. The user defaults to the current user. If none is available, the
        /// method logs and returns false.
        /// </summary>
        public async Task<bool> ReorderSingleReport(List<SingleReport> reports, User user = null)
        {
            if (reports == null || reports.Count == 0)
                return false;

            user = user ?? _userService.CurrentUser;
            if (user == null)
            {
                Logger.Log("User nicht angegeben und CurrentUser nicht gesetzt.", Severity.Info, nameof(ReorderSingleReport));
                return false;
            }

            // All reports must belong to the same district as the first one, and that district
            // must be the sorting user's. The check before the loop covers the first report. A
            // mismatch found later in the loop throws after the earlier reports in the list have
            // already been saved with their new indexes.
            var userId = reports.FirstOrDefault().UserId;
            if (userId != user.DistrictId)
                throw new UnauthorizedAccessException("Ersteller und Sortierer sind nicht die gleichen Benutzer. Ersteller=" + userId + "; Sortierer=" + user.DistrictId);

            var index = 1;
            foreach (var singleReport in reports)
            {
                if (userId != singleReport.UserId)
                    throw new UnauthorizedAccessException("UserIds stimmen in der Liste nicht überein. UserId1=" + userId + "; UserId2=" + user.DistrictId);
                if (singleReport.UserId != user.DistrictId)
                    throw new UnauthorizedAccessException("Ersteller und Sortierer sind nicht die gleichen Benutzer. Ersteller=" + userId + "; Sortierer=" + user.DistrictId);

                singleReport.IndexInTravelReport = index++;
                await SaveReport(singleReport, ignoreDate:true);
            }

            return true;
        }

        /// <summary>
        /// Closes gaps in a day's numbering. Example: in-band reports with indexes 1, 2 and 4 are
        /// loaded in that order by GetAllReportsByDate and saved as 1, 2 and 3. A day with no
        /// in-band reports yields false.
        /// </summary>
        public async Task<bool> ReorderSingleReport(DateTime date, User user = null)
        {
            var reports = await GetAllReportsByDate(date, user);
            return await ReorderSingleReport(reports.ToList(), user);
        }

        public async Task DeleteReport(SingleReport report, User user = null)
        {
            if (report == null)
                return;

            // The travel report for the report's day decides whether deletion is allowed. The user
            // falls back through GetCorrectUser when none is passed.
            var travelReport = await _travelReportService.GetTravelReport(report.Date, _userService.GetCorrectUser(user), false);

            // An in-band report cannot be removed once its day's travel report exists in any sync
            // state other than Inserted; in that case the method only logs a warning. Out-of-band
            // reports and reports on days without a travel report can always be deleted.
            if (travelReport != null && travelReport.SyncStatus != SynchronizationStatus.Inserted && !report.IsSendInOtherTravelReport)
            {
                Logger.Log($"Report {report.Id} kann nicht gelöscht werden.", Severity.Warn, nameof(DeleteReport));
                return;
            }

            await MainConnection.DeleteItem(report);

            // Only in-band reports take part in the day's numbering, so only their deletion
            // triggers a renumbering of the remaining reports of that day.
            if (!report.IsSendInOtherTravelReport)
                await ReorderSingleReport(report.Date, user);
        }

        /// <summary>
        /// Returns null, with a warning, when no row has the id. Otherwise it returns the report
        /// with its addresses, order, user or persons loaded by LoadAdditionalData.
        /// </summary>
        public async Task<ISingleReport> GetReportById<T>(int? id) where T : SingleReport, new()
        {
            var report = await MainConnection.GetItem<T>(t => t.Id == id);

            if (report == null)
            {
                Logger.Log($"Report mit der Id {id} ist nicht vorhanden.", Severity.Warn, nameof(GetReportById));
                return null;
            }

            return await LoadAdditionalData(report);
        }

        /// <summary>
        /// Builds the filter from the arguments. With onlyMyData, the current user's district id
        /// wins over the passed user, and the passed user is used only when no current user is set.
        /// Without onlyMyData, the passed user is used when given. When neither applies, func is
        /// passed on to GetTable unchanged. The user condition is joined to any caller filter
        /// through CombineAnd.
        /// </summary>
        public async Task<IEnumerable<T>> GetAllReportsByType<T>(User user = null, bool onlyMyData = false, Expression<Func<T, bool>> func = null, bool withChildren = true) where T : SingleReport, new()
        {
            if (onlyMyData)
            {
                var userId = _userService.CurrentUser?.DistrictId;
                if (userId != null)
                {
                    // userId is captured as a local so the expression compares against a fixed
                    // string and not against the CurrentUser property at query time.
                    Expression<Func<T, bool>> userFunc = item => item.UserId == userId;
                    func = userFunc.CombineAnd(func);
                }
                else if (user != null)
                {
                    Expression<Func<T, bool>> userFunc = item => item.UserId == user.DistrictId;
                    func = userFunc.CombineAnd(func);
                }
            }
            else if (user != null)
            {
                Expression<Func<T, bool>> userFunc = item => item.UserId == user.DistrictId;
                func = userFunc.CombineAnd(func);
            }

            return await MainConnection.GetTable(func, withChildren);
        }

        /// <summary>
        /// Loads without child rows because only the existence of at least one matching report
        /// matters here.
        /// </summary>
        public async Task<bool> DoAttachableOutOfBandSingleReportsExist(DateTime date, bool travelreportSynced = false, User user = null)
        {
            return (await GetAttachableOutOfBandSingleReports(date, travelreportSynced, user, withChildren: false)).Any();
        }

        /// <summary>
        /// Collects out-of-band reports that may be attached to the travel report of the given day.
        /// The stopwatch writes the time of each loading stage to the log.
        /// </summary>
        public async Task<IEnumerable<SingleReport>> GetAttachableOutOfBandSingleReports(DateTime date, bool travelreportSynced = false, User user = null, bool withChildren = true)
        {
            var watch = Stopwatch.StartNew();
            IEnumerable<SingleReport> customercontactReports = await GetAllReportsByType<CustomerContactReport>(user, onlyMyData: false, withChildren:withChildren);
            watch.Log("1", nameof(GetAttachableOutOfBandSingleReports));
            watch.Restart();

            IEnumerable<SingleReport> internalContactReports = await GetAllReportsByType<InternalContactReport>(user, onlyMyData: false, withChildren:withChildren);
            watch.Log("2", nameof(GetAttachableOutOfBandSingleReports));
            watch.Restart();

            IEnumerable<SingleReport> interestReports    = await GetAllReportsByType<InterestReport>(user, onlyMyData: false, withChildren:withChildren);
            watch.Log("3", nameof(GetAttachableOutOfBandSingleReports));
            watch.Restart();

            // Reports of all users are loaded here when user is null, since onlyMyData is false.
            // Only those flagged out of band survive the Where.
            var reports = customercontactReports.Union(internalContactReports)
                                                .Union(interestReports)
                                                .Where(item => item.IsSendInOtherTravelReport);

            // For a day whose travel report is already synced, only out-of-band reports that have
            // a valid SendDate and whose Date equals the start of the given day exactly are
            // returned.
            if (travelreportSynced)
                return reports.Where(report => report.SendDate.IsValid() && report.Date == date.Date);

            var unattachedSingleReportsInBand = await GetUnattachedSingleReportsInBand(date, user);
            watch.Log("4", nameof(GetAttachableOutOfBandSingleReports));
            watch.Restart();
            // Otherwise the method returns out-of-band reports sent on the given day or not yet
            // sent at all, together with earlier in-band reports whose day has no travel report.
            // Union drops entries that occur in both sets.
            return reports.Where(report => report.SendDate.Date == date.Date || !report.SendDate.IsValid()).Union(unattachedSingleReportsInBand);
        }

        /// <summary>
        /// Returns the current user's out-of-band reports that have not been given a valid SendDate
        /// yet, with their related data loaded.
        /// </summary>
        public async Task<IEnumerable<SingleReport>> GetOutOfBandsSingleReportsWithoutSendDate()
        {
            var customerContactReports = await GetAllReportsByType<CustomerContactReport>(onlyMyData: true);
            var internalContactReports = await GetAllReportsByType<InternalContactReport>(onlyMyData: true);
            var interestReports        = await GetAllReportsByType<InterestReport>(onlyMyData: true);

            customerContactReports = customerContactReports.Where(item => item.IsSendInOtherTravelReport && !item.SendDate.IsValid());
            internalContactReports = internalContactReports.Where(item => item.IsSendInOtherTravelReport && !item.SendDate.IsValid());
            interestReports        = interestReports.Where(item => item.IsSendInOtherTravelReport && !item.SendDate.IsValid());

            return await LoadReports(customerContactReports, internalContactReports, interestReports);
        }

        /// <summary>
        /// Merges the three typed sequences into one list and loads the related data for each
        /// entry, one report after another. The order is customer contact, internal contact, then
        /// interest reports.
        /// </summary>
        private async Task<IEnumerable<SingleReport>> LoadReports(IEnumerable<CustomerContactReport> customerContactReports,
                                                                  IEnumerable<InternalContactReport> internalContactReports,
                                                                  IEnumerable<InterestReport> interestReports)
        {
            var res = new List<SingleReport>();
            // Each sequence is turned into a list once, so the deferred Where filters applied by
            // the callers run a single time. A sequence that is already a list is used as it is.
            IList<CustomerContactReport> contactReports = customerContactReports as IList<CustomerContactReport> ?? customerContactReports?.ToList() ?? new List<CustomerContactReport>();
            IList<InternalContactReport> internalReports = internalContactReports as IList<InternalContactReport> ?? internalContactReports?.ToList() ?? new List<InternalContactReport>();
            IList<InterestReport> newInterestReports = interestReports as IList<InterestReport> ?? interestReports.ToList() ?? new List<InterestReport>();

            List<SingleReport> singleReports = contactReports.OfType<SingleReport>()
                .Union(internalReports.OfType<SingleReport>())
                .Union(newInterestReports.OfType<SingleReport>()).ToList();

            foreach (var singleReport in singleReports)
            {
                res.Add(await LoadAdditionalData(singleReport));
            }

            return res;
        }

        /// <summary>
        /// Same as the method without send date, except that it keeps out-of-band reports whose
        /// SendDate falls on the same calendar day as date.
        /// </summary>
        public async Task<IEnumerable<SingleReport>> GetOutOfBandsSingleReportsWithSendDate(DateTime date)
        {
            var customerContactReports = await GetAllReportsByType<CustomerContactReport>(onlyMyData: true);
            var internalContactReports = await GetAllReportsByType<InternalContactReport>(onlyMyData: true);
            var interestReports        = await GetAllReportsByType<InterestReport>(onlyMyData: true);

            customerContactReports = customerContactReports.Where(item => item.IsSendInOtherTravelReport && item.SendDate.Date == date.Date);
            internalContactReports = internalContactReports.Where(item => item.IsSendInOtherTravelReport && item.SendDate.Date == date.Date);
            interestReports        = interestReports.Where(item => item.IsSendInOtherTravelReport && item.SendDate.Date == date.Date);

            return await LoadReports(customerContactReports, internalContactReports, interestReports);
        }

        /// <summary>
        /// Returns the reports of one calendar day for the given user, or for the current user when
        /// none is given, with related data loaded. The result is sorted by IndexInTravelReport.
        /// Out-of-band reports are left out unless filterSendInOtherReports is false.
        /// </summary>
        public async Task<IEnumerable<SingleReport>> GetAllReportsByDate(DateTime date, User user = null, bool filterSendInOtherReports = true)
        {
            var res = new List<SingleReport>();

            user = user ?? _userService.CurrentUser;

            // Produces a half-open range from midnight to the next midnight. Example: for a value
            // at 14:30 on some day, date becomes 00:00 of that day and nextDay 00:00 of the
            // following day. A report stored at 23:59 is therefore included and one at the next
            // midnight is not.
            var nextDay = date.AddDays(1);
            date = date.Date;
            nextDay = nextDay.Date;

            var customerContactReports = await GetAllReportsByType<CustomerContactReport>(user, false, ccr => ccr.Date >= date && ccr.Date < nextDay);
            if (customerContactReports != null)
            {
                if (filterSendInOtherReports)
                    customerContactReports = customerContactReports.Where(ccr => !ccr.IsSendInOtherTravelReport);

                foreach (var customerContactReport in customerContactReports)
                {
                    res.Add(await LoadAdditionalData(customerContactReport));
                }
            }

            var internalContactReports = await GetAllReportsByType<InternalContactReport>(user, false, icr => icr.Date >= date && icr.Date < nextDay);
            if (internalContactReports != null)
            {
                if (filterSendInOtherReports)
                    internalContactReports = internalContactReports.Where(icr => !icr.IsSendInOtherTravelReport);

                foreach (var internalContactReport in internalContactReports)
                {
                    res.Add(await LoadAdditionalData(internalContactReport));
                }
            }

            var interestReports = await GetAllReportsByType<InterestReport>(user, false, ir => ir.Date >= date && ir.Date < nextDay);
            if (interestReports != null)
            {
                if (filterSendInOtherReports)
                    interestReports = interestReports.Where(ir => !ir.IsSendInOtherTravelReport);

                foreach (var report in interestReports)
                {
                    res.Add(await LoadAdditionalData(report));
                }
            }

            // OrderBy is stable, so reports with the same index keep the order customer contact,
            // internal contact, interest.
            return res.OrderBy(item => item.IndexInTravelReport);
        }

        /// <summary>
        /// Wraps a day's reports for display. With filterInterestReports set, interest reports
        /// without a visit are dropped by CreateSingleReportWrapper.
        /// </summary>
        public async Task<ObservableCollection<SingleReportWrapper>> GetSingleReportsByDate(DateTime date,
                                                                                            User user = null,
                                                                                            bool filterInterestReports = false,
                                                                                            bool filterSendInOtherReports = true)
        {
            var reports =  await GetAllReportsByDate(date, user, filterSendInOtherReports);
            return (await CreateSingleReportWrappers(reports, filterInterestReports)).ToObservableCollection();
        }

        public async Task<ObservableCollection<SingleReportWrapper>> GetAttachableSingleReportsForTravelReport(TravelReport travelReport)
        {
            IList<SingleReport> reports;

            // A synced travel report can only show the out-of-band reports dated on its own day,
            // so filtering of out-of-band reports is turned off and then inverted to keep only
            // those.
            if (travelReport.SyncStatus == SynchronizationStatus.Ok)
            {
                reports = (await GetAllReportsByDate(travelReport.Date, travelReport.CreatingUser, false))
                            .Where(item => item.IsSendInOtherTravelReport)
                            .ToList();
            }
            else
            {
                reports = (await GetAttachableOutOfBandSingleReports(travelReport.Date, false, travelReport.CreatingUser))
                            .ToList();

                // LoadAdditionalData fills in the report objects in place, so its return value is
                // not needed here.
                foreach (var singleReport in reports)
                {
                    await LoadAdditionalData(singleReport);
                }
            }

            // The wrappers are marked as sent out of band when the travel report itself is an
            // out-of-band one or is already synced.
            bool showOutOfBandsLabel = travelReport.OutOfBands || travelReport.SyncStatus == SynchronizationStatus.Ok;

            return (await CreateSingleReportWrappers(reports, filterInterestReports: false, displayInOutOfBandReport:showOutOfBandsLabel)).ToObservableCollection();
        }

        /// <summary>
        /// Fills in the navigation data that table queries do not load and returns the same
        /// instance it was given. Customer contact reports get their address and order, internal
        /// contact reports their address and user, and interest reports their interested person,
        /// customer and user when the matching ids are present.
        /// </summary>
        private async Task<SingleReport> LoadAdditionalData(SingleReport singleReport)
        {
            if (singleReport is CustomerContactReport customerContactReport)
            {
                customerContactReport.Address = await customerContactReport.LoadAddress(MainConnection);
                // OrderId may hold either an order's Id or its SubmissionNumber, so a failed
                // lookup by Id is retried by SubmissionNumber. Comparing with default(string)
                // (null) keeps orders without a submission number from matching.
                customerContactReport.Order = await MainConnection.GetItem<Order>(order => order.Id == customerContactReport.OrderId);
                if (customerContactReport.Order == null)
                    customerContactReport.Order = await MainConnection.GetItem<Order>(o => o.SubmissionNumber != default(string) && o.SubmissionNumber == customerContactReport.OrderId);
                return customerContactReport;
            }

            if (singleReport is InternalContactReport internalContactReport)
            {
                internalContactReport.Address = await internalContactReport.LoadAddress(MainConnection);
                internalContactReport.User = await _userService.GetUserById(internalContactReport.UserId);

                return internalContactReport;
            }

            if (singleReport is InterestReport interestReport)
            {
                if (interestReport.InterestedPersonId != null)
                {
                    interestReport.InterestedPerson = await _interestedPersonService.GetInterestedPersonById(interestReport.InterestedPersonId);
                }
                if (interestReport.CustomerId != null)
                {
                    // An interest report's CustomerId leads to a customer assortment, and its main
                    // customer is shown. A missing assortment leaves Customer null.
                    var customerAssortment = await _customerService.GetCustomerAssortmentByCustomerId(interestReport.CustomerId);
                    interestReport.Customer = customerAssortment?.MainCustomer;
                }

                if (!string.IsNullOrWhiteSpace(interestReport.UserId))
                    interestReport.User = await MainConnection.GetItem<User>(item => item.DistrictId == interestReport.UserId);

            }

            return singleReport;
        }

        /// <summary>
        /// Finds in-band reports dated strictly before date (full DateTime comparison) whose day
        /// has no travel report at all. All travel reports are loaded once and passed to each
        /// per-report lookup.
        /// </summary>
        public async Task<IEnumerable<SingleReport>> GetUnattachedSingleReportsInBand(DateTime date, User user = null)
        {
            user = user ?? _userService.CurrentUser;
            IEnumerable<SingleReport> reports = await GetAllSingleReports(user);
            List<TravelReport> travelReports = await _travelReportService.GetAllTravelReports(user);

            reports = reports.Where(item => item.Date.CompareTo(date) < 0 && !item.IsSendInOtherTravelReport);

            var reportsWithoutTravelReport = new List<SingleReport>();

            foreach (var report in reports)
            {
                if (await _travelReportService.GetTravelReportByDate(report.Date, report.User, true, travelReports) == null)
                {
                    reportsWithoutTravelReport.Add(report);
                }
            }

            return reportsWithoutTravelReport;
        }

        /// <summary>
        /// Counts every report on the day, including out-of-band ones, but excludes interest
        /// reports recorded without a visit.
        /// </summary>
        public async Task<int> GetAmountOfSingleReportsforDate(DateTime dt, User user = null)
        {
            var singleReports = await GetSingleReportsByDate(dt, user, true, false);
            return singleReports.Count();
        }

        /// <summary>
        /// Returns the distinct report dates after the user's latest travel report, read through
        /// raw SQLite statements on the synchronous connection. The user defaults to the current
        /// user.
        /// </summary>
        public async Task<List<DateTime>> GetValidTravelReportDates(User currentUser = null)
        {
            var res = new List<DateTime>();

            TravelReport lastReport = null;

            // SQLite fills a bare column next to MAX() from the row that holds the maximum, so
            // column 0 gives the Date of the latest travel report of this district. That value is
            // stored in ticks and is read back as a UTC DateTime.
            var sql = "SELECT tr.Date, MAX(Date)from travel_reports tr WHERE tr.CreatingUserId = ?";
            currentUser = currentUser ?? _userService.CurrentUser;
            var districtId = currentUser.DistrictId;
            try
            {
                var stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql);
                // The district id is bound to the single ? placeholder. The loop reads only the
                // first row and then stops.
                SQLite3.BindText(stmt, 1, districtId, -1, new IntPtr(-1));

                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    var index = 0;
                    lastReport = new TravelReport
                    {
                        Date = new DateTime(SQLite3.ColumnInt64(stmt, index), DateTimeKind.Utc)
                    };
                    break;
                }
                SQLite3.Finalize(stmt);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            // The three report queries compare stored ticks against the latest travel report's
            // ticks and are not filtered by user.
            var sql_interest_reports = $"SELECT ir.Date from interest_reports ir WHERE ir.Date > '{lastReport.Date.Ticks}'";
            var sql_internalcontact_reports = $"SELECT ir.Date from internalcontact_reports ir WHERE ir.Date > '{lastReport.Date.Ticks}'";
            var sql_customercontact_reports = $"SELECT cr.Date from customercontact_reports cr WHERE cr.Date > '{lastReport.Date.Ticks}'";

            try
            {
                var stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql_interest_reports);

                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    var index = 0;
                    var interestReport = new InterestReport
                    {
                        Date = new DateTime(SQLite3.ColumnInt64(stmt, index), DateTimeKind.Utc)
                    };

                    // Exact DateTime equality removes duplicates, so two reports on the same day
                    // with different times both add a date.
                    if (!res.Exists(a => a.Date.Equals(interestReport.Date)))
                    {
                        res.Add(interestReport.Date);
                    }
                }
                SQLite3.Finalize(stmt);

                stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql_internalcontact_reports);
                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    var index = 0;
                    var internalContactReport = new InternalContactReport
                    {
                        Date = new DateTime(SQLite3.ColumnInt64(stmt, index), DateTimeKind.Utc)
                    };

                    if (!res.Exists(a => a.Date.Equals(internalContactReport.Date)))
                    {
                        res.Add(internalContactReport.Date);
                    }
                }
                SQLite3.Finalize(stmt);

                stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql_customercontact_reports);
                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    var index = 0;
                    var customerContactReport = new CustomerContactReport
                    {
                        Date = new DateTime(SQLite3.ColumnInt64(stmt, index), DateTimeKind.Utc)
                    };

                    if (!res.Exists(a => a.Date.Equals(customerContactReport.Date)))
                    {
                        res.Add(customerContactReport.Date);
                    }
                }
                SQLite3.Finalize(stmt);

                
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return res;
        }

        /// <summary>
        /// Moves all interest reports of an interested person, from any user, to the given
        /// customer. It clears the person link and sets CustomerId to the customer's TmpId. Each
        /// report is saved with a full out-of-band recalculation, and SaveReport throws
        /// UnauthorizedAccessException for any report the current user may not write, which ends
        /// the loop.
        /// </summary>
        public async Task ConvertInterestReports(InterestedPerson interestedPerson, Customer customer)
        {
            var interestReports = await GetAllReportsByType<InterestReport>(onlyMyData: false);

            var filteredInterestReports = interestReports.Where(rep => rep.InterestedPersonId != null && rep.InterestedPersonId == interestedPerson.Id).ToList();

            foreach (var interestReport in filteredInterestReports)
            {
                interestReport.InterestedPerson = null;
                interestReport.InterestedPersonId = null;
                interestReport.Customer = customer;
                interestReport.CustomerId = customer.TmpId;
                await SaveReport(interestReport);
            }
        }

        public async Task<CustomerContactReport> GetContactReportForOrder(string orderId)
        {
            // The not-null check means a null orderId finds no report. The second argument is
            // passed on to GetItem unchanged.
            return await MainConnection.GetItem<CustomerContactReport>(ccr => ccr.OrderId != null && ccr.OrderId == orderId, true);
        }

        /// <summary>
        /// Runs as async void from the messenger, so the sender does not wait for the deletes to
        /// finish and cannot see their exceptions. Contact and interest reports are matched by the
        /// customer's Id.
        /// </summary>
        private async void OnCustomerDeleted(ItemDeleted<Customer> obj)
        {
            var customer = obj.Item;
            if (customer == null)
                return;

            var contactReports = await MainConnection.GetTable<CustomerContactReport>(item => item.CustomerId == customer.Id);
            await MainConnection.DeleteItems(contactReports);

            var interestReports = await MainConnection.GetTable<InterestReport>(item => item.CustomerId == customer.Id);
            await MainConnection.DeleteItems(interestReports);
        }

        /// <summary>
        /// Builds one display row for a report. It returns null only for an interest report without
        /// a visit when filterInterestReports is set, and callers skip null. The wrapper's Index is
        /// copied from the report's IndexInTravelReport.
        /// </summary>
        private async Task<SingleReportWrapper> CreateSingleReportWrapper(SingleReport sr, bool filterInterestReports, bool displayInOutOfBandReport = false)
        {
            Address address = null;

            var customerContactReport = sr as CustomerContactReport;
            var interestReport = sr as InterestReport;
            var internalContactReport = sr as InternalContactReport;

            if (interestReport != null && filterInterestReports && !interestReport.ReportWithVisit)
                return null;

            var wrapper = new SingleReportWrapper
            {
                Index = sr.IndexInTravelReport
            };

            if (customerContactReport != null)
            {
                // A report whose address or location is missing gets it loaded here. Otherwise the
                // address already on the report is used for the city, street and postal code.
                if (customerContactReport.Address?.Location == null)
                {
                    address = await customerContactReport.LoadAddress(MainConnection);
                }
                else
                {
                    address = customerContactReport.Address;
                }
                wrapper.Description = "Kontaktbericht";
                wrapper.CustomerId = customerContactReport.CustomerId;
                // The customer text is built from the report's own Address property, not from the
                // local address loaded above.
                if (customerContactReport.Address != null)
                {
                    wrapper.Customer = customerContactReport.Address.Name1 + " " + customerContactReport.Address.Name2;
                }
                else
                {
                    Logger.Log($"{customerContactReport.Date}: customerContactReport.Address == null", Severity.Warn, nameof(CreateSingleReportWrapper));
                    wrapper.Customer = "Konnte nicht gefunden werden";
                }
                wrapper.Report = sr;
                wrapper.Notes = customerContactReport.RouteAnnotation;
                // The description is chosen in steps: it starts as "Kontaktbericht", becomes
                // "Besuch mit Auftrag" when an order id is present, and otherwise depends on the
                // report type. Example: a report without an order and of type VisitWithoutOrder
                // ends as "Besuch ohne Auftrag". Any other type keeps "Kontaktbericht".
                if (!string.IsNullOrEmpty(customerContactReport.OrderId))
                {
                    wrapper.Description = "Besuch mit Auftrag";
                }
                else
                {
                    if (customerContactReport.CustomerContactReportType ==
                        CustomerContactReportType.CustomerNotFound)
                    {
                        wrapper.Description = "Besuch, nicht angetroffen";
                    }

                    if (customerContactReport.CustomerContactReportType ==
                        CustomerContactReportType.VisitWithoutOrder)
                    {
                        wrapper.Description = "Besuch ohne Auftrag";
                    }
                }
            }
            else if (interestReport != null)
            {
                wrapper.Description = "Interessentenbericht";
                // For interest reports the CustomerId column of the wrapper carries the interested
                // person's id.
                wrapper.CustomerId = interestReport.InterestedPersonId;

                if (interestReport.InterestedPerson != null)
                {
                    wrapper.Customer = interestReport.InterestedPerson.Name;
                }
                else
                {
                    Logger.Log($"{interestReport.Date}: interestReport.InterestedPerson == null", Severity.Warn, nameof(CreateSingleReportWrapper));
                }
                // When both a customer and an interested person are present, the customer's name
                // replaces the person's name set just before. Each missing part only causes a
                // warning.
                if (interestReport.Customer != null)
                {
                    wrapper.Customer = interestReport.Customer.Name;
                }
                else
                {
                    Logger.Log($"{interestReport.Date}: interestReport.Customer == null", Severity.Warn, nameof(CreateSingleReportWrapper));
                }
                wrapper.Report = sr;
                wrapper.Notes = interestReport.RouteAnnotation;

                if (interestReport.InterestedPerson != null)
                {
                    if (interestReport.InterestedPerson.Address?.Location == null)
                    {
                        // The return value of LoadAddress is not used; the address is taken from
                        // InterestedPerson.Address after the call.
                        await interestReport.InterestedPerson.LoadAddress(MainConnection);
                    }

                    address = interestReport.InterestedPerson.Address;
                }
            }
            else if (internalContactReport != null)
            {
                if (internalContactReport.Address?.Location == null)
                {
                    address = await internalContactReport.LoadAddress(MainConnection);
                }
                else
                {
                    address = internalContactReport.Address;
                }

                wrapper.Description = "Interner Kontaktbericht";
                if(internalContactReport.Address?.Location == null) 
                    Logger.Log($"{internalContactReport.Date}: internalContactReport.Address == null", Severity.Warn, nameof(CreateSingleReportWrapper));
                // Null-conditional access combined with string concatenation gives " " when the
                // address is missing, because null parts concatenate as empty strings.
                wrapper.Customer = internalContactReport.Address?.Name1 + " " + internalContactReport.Address?.Name2;
                wrapper.CustomerId = internalContactReport.User?.PersonalCustomerId;
                wrapper.Report = sr;
                if (internalContactReport.RouteAnnotation != null)
                    wrapper.Notes = internalContactReport.RouteAnnotation;
            }

            // Location fields come from the local address chosen in the branch above and stay null
            // when none was found.
            wrapper.City = address?.Location?.City;
            wrapper.StreetWithNumber = address?.Location?.StreetWithNumber;
            wrapper.PostalCode = address?.Location?.PostalCode;
            wrapper.SendInOutOfBand = displayInOutOfBandReport;
            return wrapper;
        }

        /// <summary>
        /// Builds the wrappers one after another, skips the null results of filtered interest
        /// reports and sorts by Index. OrderBy is stable, so equal indexes keep the input order.
        /// </summary>
        private async Task<List<SingleReportWrapper>> CreateSingleReportWrappers(IEnumerable<SingleReport> singleReports, bool filterInterestReports, bool displayInOutOfBandReport = false)
        {
            var wrappers = new List<SingleReportWrapper>();
            foreach (var sr in singleReports)
            {
                var wrapper = await CreateSingleReportWrapper(sr, filterInterestReports, displayInOutOfBandReport);
                if (wrapper != null)
                {
                    wrappers.Add(wrapper);

                }
            }
            return wrappers.OrderBy(item => item.Index).ToList();
        }

        #region Report Queries

        public async Task<List<InterestReport>> GetInterestReportsForInterestedPerson(string interestedPersonId)
        {
            return await MainConnection.GetTable<InterestReport>(item => item.InterestedPersonId == interestedPersonId);
        }

        /// <summary>
        /// Builds a flat list of date headers followed by their entries for the management view,
        /// newest dates first. In sales manager mode the queries are limited to CurrentMinorUser.
        /// Otherwise user stays null and the queries apply no user filter.
        /// </summary>
        public async Task<ObservableCollection<ContactReportManagementTemplate>> GetContactReportTemplates(DateTime from,
                                                                                                   DateTime to,
                                                                                                   Customer customer = null
                                                                                                 , bool ShowCustomerContactReports = true
                                                                                                 , bool ShowInterestedPersonReports = true
                                                                                                 , bool ShowInternalContactReports = true
                                                                                                  )
        {
            var res = new ObservableCollection<ContactReportManagementTemplate>();

            User user = null;
            ContactReportManagementHeader actHeader = null;
            if (_userService.IsSalesManagerModeActive)
            {
                user = _userService.CurrentMinorUser;
            }

            var reports = new List<SingleReport>();
            var customerContactReports = new List<CustomerContactReport>();
            var interestReports = new List<InterestReport>();
            var internalReports = new List<InternalContactReport>();

            if (ShowCustomerContactReports)
                customerContactReports = await GetCustomerContactReports(from, to, user);
            if (ShowInterestedPersonReports)
                interestReports = await GetInterestPersonReports(from, to, user);
            if (ShowInternalContactReports)
                internalReports = await GetInternalContactReports(from, to, user);

            reports.AddRange(interestReports);
            reports.AddRange(customerContactReports);
            reports.AddRange(internalReports);

            reports = reports.OrderByDescending(item => item.Date).ToList();
            var grouped = reports.GroupBy(item => item.UserId).ToList();
            // District names are shown only when the reports come from more than one UserId.
            var showDistricts = grouped.Count > 1;

            foreach (var singleReport in reports)
            {
                // A new header starts whenever the Date differs from the previous report's Date.
                // Because the list is sorted, equal dates are adjacent. Example: dates A, A, B
                // give header A, two entries, header B, one entry. Dates are compared with their
                // time of day, so reports at different times of one day get separate headers.
                if (actHeader == null || actHeader.Date != singleReport.Date)
                {
                    actHeader = new ContactReportManagementHeader(singleReport.Date, showDistricts);
                    res.Add(actHeader);
                }
                
                var wrapper = await CreateSingleReportWrapper(singleReport, false);
                // Each entry is added both as a child of its header and to the flat list right
                // after it, so the list and the header's children hold the same entries.
                var entry = new ContactReportManagementEntry(wrapper, actHeader, showDistricts);
                actHeader.AddChild(entry);
                res.Add(entry);
            }


            return res;
        }

        private async Task<List<CustomerContactReport>> GetCustomerContactReports(DateTime from, DateTime to, User user)
        {
            var results = new List<CustomerContactReport>();

            // The bounds are embedded as ticks and include both ends. In SQLite a unary plus
            // leaves cr.OrderId unchanged but keeps that term from driving an index lookup. The
            // join accepts either a SubmissionNumber or an Id in OrderId, matching
            // LoadAdditionalData.
            var sql = $"SELECT cr.Id, cr.CustomerId, cr.OrderId, cr.UserId, cr.Annotation, cr.RouteAnnotation, cr.Notes, cr.Date, " +
                      $"o.OrderType, o.TotalPriceValue, o.SyncStatus, " +
                      $"a.Salutation, a.Name1, a.Name2, a.EMail, " +
                      $"l.Street, l.Number, l.PostalCode, l.City " +
                      $"FROM customercontact_reports cr " +
                      $"LEFT JOIN orders o ON +cr.OrderId=o.SubmissionNumber OR +cr.OrderId=o.Id " +
                      $"LEFT JOIN addresses a ON cr.AddressId=a.Id " +
                      $"LEFT JOIN locations l ON a.LocationId=l.Id " +
                      $"WHERE cr.Date >= {from.Ticks} AND cr.Date <= {to.Ticks}";
            // The ? placeholder is added only with a user filter, and it is then the first and
            // only parameter bound below.
            if (user != null)
            {
                sql += " AND cr.UserId = ?";
            }
            try
            {
                var stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql);
                if (user != null)
                    SQLite3.BindText(stmt, 1, user.DistrictId, -1, new IntPtr(-1));

                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    // Index 0 to 18 must follow the SELECT column order exactly. Every ++index
                    // moves to the next column, so adding or moving a column in the query requires
                    // the same change here.
                    var index = 0;

                    var report = new CustomerContactReport
                    {
                        Id = SQLite3.ColumnInt(stmt, index),
                        CustomerId = SQLite3.ColumnText16(stmt, ++index),
                        OrderId = SQLite3.ColumnText16(stmt, ++index),
                        UserId = SQLite3.ColumnText16(stmt, ++index),
                        Annotation = SQLite3.ColumnText16(stmt, ++index),
                        RouteAnnotation = SQLite3.ColumnText16(stmt, ++index),
                        Notes = SQLite3.ColumnText16(stmt, ++index),
                        Date = new DateTime(SQLite3.ColumnInt64(stmt, ++index), DateTimeKind.Utc)
                    };

                    var order = new Order
                    {
                        Id = report.OrderId,
                        OrderType = (OrderType) SQLite3.ColumnInt(stmt, ++index),
                        TotalPriceValue = (decimal)SQLite3.ColumnDouble(stmt, ++index),
                        SyncStatus = (SynchronizationStatus) SQLite3.ColumnInt(stmt, ++index),
                        Description = SQLite3.ColumnInt(stmt, index).ToString()
                    };

                    var address = new Address
                    {
                        Salutation = SQLite3.ColumnText16(stmt, ++index),
                        Name1 = SQLite3.ColumnText16(stmt, ++index),
                        Name2 = SQLite3.ColumnText16(stmt, ++index),
                        EMail = SQLite3.ColumnText16(stmt, ++index)
                    };

                    var location = new Location
                    {
                        Street = SQLite3.ColumnText16(stmt, ++index),
                        Number = SQLite3.ColumnText16(stmt, ++index),
                        PostalCode = SQLite3.ColumnText16(stmt, ++index),
                        City = SQLite3.ColumnText16(stmt, ++index)
                    };
                    address.Location = location;
                    report.Address = address;
                    // The order is attached whenever the report has an order id, even when the
                    // join found no order row; in that case its columns read as 0.
                    if(!string.IsNullOrWhiteSpace(order.Id)){
                        report.Order = order;
                    }

                    results.Add(report);
                }

                SQLite3.Finalize(stmt);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return results;
        }

        private async Task<List<InterestReport>> GetInterestPersonReports(DateTime @from, DateTime to, User user)
        {
            var results = new List<List<object>> { };

            // The columns are read by position: report 0 to 6, customer id and address id 7 to 8,
            // person id and address id 9 to 10, then address 11 to 14 and location 15 to 18. The
            // address join takes the customer's address or the person's address.
            var sql = $"SELECT ir.Id as \"irId\", ir.InterestedPersonId, ir.UserId, ir.Annotation, ir.RouteAnnotation, ir.Notes, ir.Date, " +
                      $"c.Id as \"cId\", c.AddressId, ip.Id as \"ipId\", ip.AddressId, a.Salutation, a.Name1, a.Name2, a.EMail, " +
                      $"l.Street, l.Number, l.PostalCode, l.City " +
                      $"FROM interest_reports ir " +
                        $"LEFT JOIN customers c ON ir.CustomerId=c.Id " +
                        $"LEFT JOIN interested_persons ip ON ir.InterestedPersonId=ip.Id " +
                        $"LEFT JOIN addresses a ON c.AddressId=a.Id OR ip.AddressId=a.Id " +
                        $"LEFT JOIN locations l ON a.LocationId=l.Id " +
                      $"WHERE ir.Date >= {from.Ticks} AND ir.Date <= {to.Ticks}";
            if (user != null)
            {
                sql += " AND ir.UserId = ?";
            }
            try
            {
                var stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql);
                if (user != null)
                    SQLite3.BindText(stmt, 1, user.DistrictId, -1, new IntPtr(-1));

                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    var index = 0;

                    var report = new InterestReport
                    {
                        Id = SQLite3.ColumnInt(stmt, index),
                        InterestedPersonId = SQLite3.ColumnText16(stmt, ++index),

                        UserId = SQLite3.ColumnText16(stmt, ++index),
                        Annotation = SQLite3.ColumnText16(stmt, ++index),
                        RouteAnnotation = SQLite3.ColumnText16(stmt, ++index),
                        Notes = SQLite3.ColumnText16(stmt, ++index),
                        Date = new DateTime(SQLite3.ColumnInt64(stmt, ++index), DateTimeKind.Utc)
                    };

                    var customer = new Customer
                    {
                        Id = SQLite3.ColumnText16(stmt, ++index),
                        AddressId = SQLite3.ColumnInt(stmt, ++index)
                    };

                    var person = new InterestedPerson
                    {
                        Id = SQLite3.ColumnText16(stmt, ++index),
                        AddressId = SQLite3.ColumnInt(stmt, ++index)
                    };

                    var address = new Address
                    {
                        Salutation = SQLite3.ColumnText16(stmt, ++index),
                        Name1 = SQLite3.ColumnText16(stmt, ++index),
                        Name2 = SQLite3.ColumnText16(stmt, ++index),
                        EMail = SQLite3.ColumnText16(stmt, ++index)
                    };

                    var location = new Location
                    {
                        Street = SQLite3.ColumnText16(stmt, ++index),
                        Number = SQLite3.ColumnText16(stmt, ++index),
                        PostalCode = SQLite3.ColumnText16(stmt, ++index),
                        City = SQLite3.ColumnText16(stmt, ++index)
                    };
                    address.Location = location;

                    // The same address object is given to both customer and person when both ids
                    // are present.
                    if (!string.IsNullOrWhiteSpace(customer.Id))
                    {
                        customer.Address = address;
                        report.Customer = customer;
                    }

                    if (!string.IsNullOrWhiteSpace(person.Id))
                    {
                        person.Address = address;
                        report.InterestedPerson = person;
                    }

                    // Rows that resolve to neither a customer nor an interested person are left
                    // out of the result.
                    if (report.InterestedPerson == null && report.Customer == null)
                        continue;

                    results.Add(new List<object> {report, customer, person, address, location});
                }

                SQLite3.Finalize(stmt);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            // Each row list holds the report first; only that element is returned.
            return results.Select(item => item[0] as InterestReport).ToList();
        }

        private async Task<List<InternalContactReport>> GetInternalContactReports(DateTime @from, DateTime to, User user)
        {
            var results = new List<List<object>> { };

            // Columns 0 to 5 are the report, 6 to 9 the address and 10 to 13 the location, read in
            // that order below.
            var sql = $"SELECT ir.Id, ir.UserId, ir.Annotation, ir.RouteAnnotation, ir.Notes, ir.Date, " +
                      $"a.Salutation, a.Name1, a.Name2, a.EMail, " +
                      $"l.Street, l.Number, l.PostalCode, l.City " +
                      $"FROM internalcontact_reports ir " +
                        $"LEFT JOIN addresses a ON ir.AddressId=a.Id " +
                        $"LEFT JOIN locations l ON a.LocationId=l.Id " +
                      $"WHERE ir.Date >= {from.Ticks} AND ir.Date <= {to.Ticks}";
            if (user != null)
            {
                sql += " AND ir.UserId = ?";
            }
            try
            {
                var stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sql);
                if (user != null)
                    SQLite3.BindText(stmt, 1, user.DistrictId, -1, new IntPtr(-1));

                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    var index = 0;

                    var report = new InternalContactReport
                    {
                        Id = SQLite3.ColumnInt(stmt, index),
                        UserId = SQLite3.ColumnText16(stmt, ++index),
                        Annotation = SQLite3.ColumnText16(stmt, ++index),
                        RouteAnnotation = SQLite3.ColumnText16(stmt, ++index),
                        Notes = SQLite3.ColumnText16(stmt, ++index),
                        Date = new DateTime(SQLite3.ColumnInt64(stmt, ++index), DateTimeKind.Utc)
                    };

                    var address = new Address
                    {
                        Salutation = SQLite3.ColumnText16(stmt, ++index),
                        Name1 = SQLite3.ColumnText16(stmt, ++index),
                        Name2 = SQLite3.ColumnText16(stmt, ++index),
                        EMail = SQLite3.ColumnText16(stmt, ++index)
                    };

                    var location = new Location
                    {
                        Street = SQLite3.ColumnText16(stmt, ++index),
                        Number = SQLite3.ColumnText16(stmt, ++index),
                        PostalCode = SQLite3.ColumnText16(stmt, ++index),
                        City = SQLite3.ColumnText16(stmt, ++index)
                    };
                    address.Location = location;
                    report.Address = address;
                    
                    results.Add(new List<object> { report, address, location });
                }

                SQLite3.Finalize(stmt);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return results.Select(item => item[0] as InternalContactReport).ToList();
        }
        #endregion

        /// <summary>
        /// Reads the same-day in-band reports of the user, or of the current user when none is
        /// given, as wrappers sorted by Index, and returns the index after the last one. Example:
        /// indexes 1, 2 and 3 give 4. A day with no such reports gives 1.
        /// </summary>
        private async Task<int> GetNextIndexForSingleReport(DateTime date, User user = null)
        {
            var reports = await GetSingleReportsByDate(date, user);
            var last = reports.LastOrDefault();
            return last == null ? 1 : last.Index + 1;
        }
    }
}

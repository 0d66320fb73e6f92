/*
 * Manages interested persons in the local SQLite database: loading them filtered by read
 * permission and sync deletion state, saving them with their address and location, deleting them
 * through the synchronization service, and turning one into a customer. New ids come from a
 * counter kept in the user settings, prefixed with the current user's district id. The same
 * counter is advanced when a sync response reports an id conflict, and the person and its interest
 * reports are then renamed. List wrappers are built from a raw SQL aggregate over interest
 * reports, run on a background thread.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Customers;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Customers
{
    public class InterestedPersonService : DatabaseAware, IInterestedPersonService
    {
        private readonly IUserService _userService;
        private readonly ICustomerService _customerService;
        private readonly ISynchronizationService _synchronizationService;
        /// <summary>
        /// Holds the messenger subscription made in the constructor for the lifetime of the
        /// service.
        /// </summary>
        private MvxSubscriptionToken _holidayRequestToken;

        public InterestedPersonService(IDatabaseConnectionService connectionService, IUserService userService, ISynchronizationService synchronizationService, ICustomerService customerService, IMvxMessenger messenger) : base(connectionService)
        {
            _userService = userService;
            _synchronizationService = synchronizationService;
            _customerService = customerService;

            // Every HandleResponse<InterestedPerson> message reaches
            // HandleInterestedPersonResponse, which ignores all but id-conflict errors.
            _holidayRequestToken = messenger.Subscribe<HandleResponse<InterestedPerson>>(HandleInterestedPersonResponse);
        }

        /// <summary>
        /// Load all InterestedPersons for an userId
        /// </summary>
        /// <param name="userId">Id of this user, null or empty returns an empty list</param>
        /// <param name="loadAddress">LoadAddress relation (Address attribute)</param>
        /// <returns>A List of InterestedPersons whose data the current user can read</returns>
        public async Task<List<InterestedPerson>> GetInterestedPersonsForUser(string userId, bool loadAddress = true)
        {
            // A null, empty or whitespace user id gives an empty list without touching the
            // database.
            if(string.IsNullOrWhiteSpace(userId))
                return new List<InterestedPerson>();

            // Rows with DeletedAt set are excluded in the query.
            var interestedPersons = await MainConnection.GetTable<InterestedPerson>(item => item.DeletedAt == null);

            // Permission and the sync service's deletion mark are checked in memory, after the
            // rows are loaded.
            interestedPersons = interestedPersons
                .Where(item => _userService.UserCanReadUserData(item.CreatingUserId) && !_synchronizationService.CheckIfDeleted(item))
                .ToList();

            if(loadAddress)
            {
                // Each address is loaded with its own awaited query, so a long list costs one
                // extra query per person.
                foreach(var interestedPerson in interestedPersons)
                {
                    interestedPerson.Address = await interestedPerson.LoadAddress(MainConnection);
                }
            }

            return interestedPersons;
        }

        /// <summary>
        /// Load a InterestedPerson with an ID
        /// </summary>
        /// <param name="id">Id of the InterestedPerson</param>
        /// <returns>A InterestedPerson with a matching ID otherwise null</returns>
        public async Task<InterestedPerson> GetInterestedPersonById(string id)
        {
            var interestedPerson = await MainConnection.GetItem<InterestedPerson>(ip => ip.Id == id);


            // No match returns null before any relation is loaded.
            if (interestedPerson == null)
                return null;

            interestedPerson.Address = await interestedPerson.LoadAddress(MainConnection);

            // CreatingUser is filled only here, not in GetInterestedPersonsForUser, and
            // ChangeInterestedPersonToCustomer reads its district and region.
            interestedPerson.CreatingUser = await _userService.GetUserById(interestedPerson.CreatingUserId);

            return interestedPerson;
        }

        /// <summary>
        /// Save a InterestedPerson, if InterestedPerson Id is null a new one will be generated
        /// </summary>
        /// <param name="interestedPerson">InterestedPerson to save</param>
        /// <returns>The Id of the new or saved InterestedPerson</returns>
        public async Task<string> SaveInterestedPerson(InterestedPerson interestedPerson)
        {
            // A null argument is logged and gives a null id instead of throwing.
            if(interestedPerson == null)
            {
                Logger.Log("InterestedPerson == null", Severity.Warning);
                return null;
            }

            // Only a person without an id gets a fresh number and the Inserted status; existing
            // ones keep theirs.
            if(string.IsNullOrWhiteSpace(interestedPerson.Id))
            {
                interestedPerson.Id = await CreateNewInterestedPersonId();
                interestedPerson.SyncStatus = SynchronizationStatus.Inserted;
            }

            _synchronizationService.MarkForUpdate(interestedPerson);

            // Location is written first so that its Id can be copied into Address.LocationId
            // before the address is written, and the person is written last. Address and Location
            // must both be set.
            await MainConnection.UpdateItem(interestedPerson.Address.Location);
            interestedPerson.Address.LocationId = interestedPerson.Address.Location.Id;
            await MainConnection.UpdateItem(interestedPerson.Address);

            await MainConnection.UpdateItem(interestedPerson, true);

            return interestedPerson.Id;
        }

        /// <summary>
        /// Permanently delete the InterestedPerson
        /// </summary>
        /// <param name="interestedPerson">Interested person to delete</param>
        public async Task DeleteInterestedPerson(InterestedPerson interestedPerson)
        {
            // A person with a null id was never stored, so there is nothing to remove.
            if (interestedPerson.Id == null)
                return;

            // When MarkForDelete returns true the row is removed outright; otherwise the row is
            // updated so the state set by MarkForDelete is kept for synchronization.
            if(_synchronizationService.MarkForDelete(interestedPerson))
            {
                await MainConnection.DeleteItem(interestedPerson);

            } else
            {
                await MainConnection.UpdateItem(interestedPerson);
            }
        }

        public async Task<Customer> ChangeInterestedPersonToCustomer(InterestedPerson interestedPerson)
        {

            // The temporary id serves as both TmpId and Id of the new customer.
            var tmpId = await _customerService.CreateTmpCustomerId();

            // District and sales region are copied from the creating user, so CreatingUser must be
            // loaded, as GetInterestedPersonById does.
            var customer = new Customer
            {
                Address = new Models.Common.Address(interestedPerson.Address),
                SyncStatus = SynchronizationStatus.Inserted,
                CreationDate = DateTime.UtcNow,
                DistrictId = interestedPerson.CreatingUser.DistrictId,
                District = interestedPerson.CreatingUser.District,
                SalesRegionId = interestedPerson.CreatingUser.RegionId,
                SalesRegion = interestedPerson.CreatingUser.Region,
                TmpId = tmpId,
                Id = tmpId,
            };

            var newCustomer = await _customerService.AddCustomer(customer);

            // The report service is resolved at call time; if none is registered, the interest
            // reports are not converted.
            if (Mvx.IoCProvider.TryResolve(out ISingleReportService singleReportService))
            {
                await singleReportService.ConvertInterestReports(interestedPerson, customer);
            }

            // The person is deleted only after the customer is added and the reports are
            // converted.
            await DeleteInterestedPerson(interestedPerson);

            return newCustomer;
        }

        /// <summary>
        /// Creates a new interested person id using the settings of the current user
        /// </summary>
        /// <returns>The new id</returns>
        public async Task<string> CreateNewInterestedPersonId()
        {
            // Example: counter "41" and district "123" give parsed 42 and id "1230000042". A null
            // counter leaves parsed at 0, so the first id ends in "0000001".
            var settings = await _userService.LoadSettings();
            var parsed = 0;
            // A counter that is set but not numeric throws, and no id is produced.
            if (settings.InterestedPersonId != null &&
               !int.TryParse(settings.InterestedPersonId, out parsed))
            {
                throw new Exception(string.Format("Die Interessentennummer {0} für Bezirk {1} konnte nicht geparsed werden",
                                                  settings.InterestedPersonId,
                                                  _userService.CurrentUser.DistrictId));
            }

            var result = string.Format("{0}{1:D7}", _userService.CurrentUser.DistrictId,
                                       ++parsed);

            // The incremented counter is saved, so the next call continues from 42.
            settings.InterestedPersonId = parsed.ToString();

            await _userService.SaveSettings(settings, null, true);

            return result;
        }

        /// <summary>
        /// Holds one row of the report aggregate: latest report date, the person or customer id,
        /// and the report count.
        /// </summary>
        internal class InterestedPersonReportConcat
        {
            public DateTime Date { get; set; }
            public string Id { get; set; }
            public int Count { get; set; }
            public InterestedPersonReportConcat(DateTime date, string id, int count)
            {
                Date = date;
                Id = id;
                Count = count;
            }
        }

        /// <summary>
        /// Performance optimized list with InterestedPersonWrapper
        /// </summary>
        /// <param name="persons">InterestedPersons to convert</param>
        /// <param name="showDistrict">Show DistrictId in the Wrapper or SalesRegion</param>
        /// <returns>A list of InterestedPersonWrapper</returns>
        public Task<List<InterestedPersonWrapper>> GetInterestedPersonWrappers(List<InterestedPerson> persons, bool showDistrict = false)
        {
            // The work runs on a thread-pool thread with the synchronous connection, and a null
            // list faults the returned task instead of throwing at the call.
            return Task.Run(() =>
            {
                persons.RequiresNotNull(nameof(persons));

                if (!persons.Any())
                    return new List<InterestedPersonWrapper>();

                var result = new List<InterestedPersonWrapper>();

                // The table name is taken from the ORM mapping, so the raw SQL follows any mapped
                // name of InterestReport.
                var table = SynchronousMainConnection.GetMapping(typeof(Models.Reports.InterestReport)).TableName;
                // Grouping by both ids gives one row per person or customer, with its newest date
                // and its number of reports.
                var sqlReports = "select max(Date), CustomerId, InterestedPersonId, Count(*) from " + table + " group by interestedpersonId, customerId";

                var reports = new List<InterestedPersonReportConcat>();
                var stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, sqlReports);
                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    var date = new DateTime(SQLite3.ColumnInt64(stmt, 0), DateTimeKind.Utc);
                    var customerId = SQLite3.ColumnText16(stmt, 1);
                    var interestedPErsonId = SQLite3.ColumnText16(stmt, 2);
                    var anzahl = SQLite3.ColumnInt(stmt, 3);
                    // Rows are keyed by the interested person id, with the customer id used when
                    // that id is null.
                    reports.Add(new InterestedPersonReportConcat(date, interestedPErsonId ?? customerId, anzahl));
                }

                // Finalizing releases the prepared statement once all rows are read.
                SQLite3.Finalize(stmt);

                foreach (var interestedPerson in persons)
                {
                    // Each person is matched by a linear search of the aggregate rows.
                    var concat = reports.FirstOrDefault(item => item.Id == interestedPerson.Id);
                    // A person without reports is logged as an error but still added, with null
                    // date and count.
                    if(concat == null)
                    {
                        Logger.Log($"Concat für Person={interestedPerson.Id} == null", Severity.Error);
                    }
                    Logger.Log($"{concat?.Count}");
                    result.Add(new InterestedPersonWrapper(interestedPerson, concat?.Date.ToLocalTime(),
                                                           concat?.Count, showDistrict));
                }

                return result;
            });
        }

        #region Event Handling

        private async void HandleInterestedPersonResponse(HandleResponse<InterestedPerson> obj)
        {
            // Only responses that carry the interested-person id error code are handled.
            if (obj.Error == null || obj.Error.ErrorCode != GlobalConstants.InterestedPersonIdErrorCode)
                return;

            var interestedPerson = obj.ResponseItem;
            if (interestedPerson == null) return;
            var settings = await _userService.LoadSettings();
            // Uses the same counter as CreateNewInterestedPersonId. Example: counter "9" and
            // district "55" give 10, padded to "0000010", and the new id "550000010".
            var id = int.Parse(settings.InterestedPersonId) + 1;
            var stringId = id.ToString().PadLeft(7, '0');
            var newId = $"{_userService.CurrentUser.DistrictId}{stringId}";
            settings.InterestedPersonId = id.ToString();
            await _userService.SaveSettings(settings, null, true);

            // Reports are fetched by the old id, before the person's Id is replaced.
            var reports = await MainConnection.GetTable<Models.Reports.InterestReport>(report => report.InterestedPersonId == interestedPerson.Id);

            foreach (var interestReport in reports)
            {
                interestReport.InterestedPersonId = newId;
            }

            // The person takes the new id before being written, and its reports are written after
            // it with the same id.
            interestedPerson.Id = newId;

            await MainConnection.UpdateItem(interestedPerson);

            await MainConnection.UpdateItems(reports);
        }

        #endregion Event Handling
    }
}

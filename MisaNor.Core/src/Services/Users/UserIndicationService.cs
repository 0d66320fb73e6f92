/*
 * Keeps the local indications table in step with the current user and builds the dashboard's list
 * of pending notices from it. Reads go through GetAllIndications, which drops rows outside their
 * start and end window. DoLoadPendingIndications then hides completed, dismissed, far-off and
 * unreadable items, rewrites titles for display and can merge items of the same flavor into one
 * counted entry. The result of an unfiltered load is cached in _indications. Methods that save,
 * delete or dismiss indications reset that cache, so the next unfiltered load reads the table
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Services;
using MisaNor.Core.Application;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;

namespace MisaNor.Core.Services.Users
{
    public class UserIndicationService : DatabaseAware, IUserIndicationService
    {
        #region Fields

        /// <summary>
        /// An indication with a due time is listed only while that due time is less than this many
        /// days ahead of now.
        /// </summary>
        private const int NearFutureDays = 7;

        #region Private IEnumerable<Indication> _indications
        /// <summary>
        /// Holds the last unfiltered result of DoLoadPendingIndications. Null means it must be
        /// rebuilt; every write path that can change the list sets it back to null.
        /// </summary>
        private IEnumerable<Indication> _indications;
        #endregion

        #region Private IApplicationConfiguration _appConfiguration
        private readonly IApplicationConfiguration _appConfiguration;
        #endregion

        #region Private IUserService _userService
        private readonly IUserService _userService;
        #endregion

        #endregion // Fields

        #region Constructor

        public UserIndicationService(IDatabaseConnectionService connectionService, IApplicationConfiguration appConfiguration, IUserService userService) : base(connectionService)
        {
            _appConfiguration = appConfiguration;
            _userService = userService;
        }

        #endregion // Constructor

        #region Private Methods

        /// <summary>
        /// Applies the optional filter in the query, then applies the time-window check in memory.
        /// Callers that need only visible rows should use this instead of reading MainConnection
        /// directly.
        /// </summary>
        private async Task<List<Indication>> GetAllIndications(Expression<Func<Indication, bool>> func = null)
        {
            var res = await MainConnection.GetTable(func);
            return res.Where(CheckTime).ToList();
        }

        /// <summary>
        /// Both bounds are inclusive and a missing bound is open. For example, a start one hour ago
        /// and no end passes, while a start one hour ahead fails. The check compares against local
        /// time.
        /// </summary>
        private bool CheckTime(Indication item)
        {
            var now = DateTime.Now;
            if (item.StartTime == null)
            {
                return item.EndTime == null || now.CompareTo(item.EndTime.Value) <= 0;
            }
            return now.CompareTo(item.StartTime.Value) >= 0 && (item.EndTime == null || now.CompareTo(item.EndTime.Value) <= 0);
        }

        #endregion // Private Methods

        #region IUserIndicationService Implementation

        public async Task<IEnumerable<Indication>> LoadPendingIndications(Expression<Func<Indication, bool>> func = null)
        {
            // A filtered call never reads or fills the cache. An unfiltered call returns the cache
            // if it is set and otherwise rebuilds it.
            return (func == null ? _indications : null) ?? (await DoLoadPendingIndications(func));
        }

        public async Task MarkAsOpened(Indication indication)
        {
            // This does not reset _indications, so an already cached list keeps this object as it
            // is in memory until something else clears the cache.
            indication.HasBeenOpened = true;
            await MainConnection.UpdateItem(indication);
        }

        public async Task SaveIndication(Indication indication)
        {
            indication.SyncStatus = SynchronizationStatus.Ok;

            // Resetting the cache here also covers the inserts done through UpdateIndication and
            // InsertOrUpdateVersionUpdateIndication.
            _indications = null;

            await MainConnection.UpdateItem(indication);
        }

        public async Task UpdateIndication(IndicationFlavor flavor, string objectReference, bool completed, string title = null, string userMessage = null, User user = null)
        {
            // If no user is passed, the current user is used.
            user = user ?? _userService.CurrentUser;

            // Matches are found by flavor and object reference among the indications whose time
            // window is open now, so a row outside its window is ignored and may be created again.
            var indications = (await GetAllIndications()).Where(item => item.Flavor == flavor && item.ObjectReference == objectReference).ToList();

            // A new row is created only for an open state. If completed is true and nothing
            // matches, the call does nothing.
            if (!indications.Any() && !completed)
            {
                var indication = new Indication
                {
                    Completed = false,
                    CreatorId = user.DistrictId,
                    Creator = user,
                    Flavor = flavor,
                    DueTimestamp = DateTime.UtcNow,
                    ObjectReference = objectReference,
                    ObjectTitle = title,
                    UserMessage = userMessage,
                    SyncStatus = SynchronizationStatus.Ok
                };

                // Appointment indications are stored without a creator. The pending list keeps
                // rows with a null CreatorId, so these appear for every user.
                if (flavor == IndicationFlavor.Appointment)
                {
                    indication.Creator = null;
                    indication.CreatorId = null;
                }

                await SaveIndication(indication);
            }

            // When a row was just created, this list is empty and the loop does nothing. Otherwise
            // every match gets the new completed flag, but the cache is not reset.
            foreach (var indication in indications)
            {
                indication.Completed = completed;
                await MainConnection.UpdateItem(indication);
            }
        }

        public async Task RemoveAllIndicationsOfFlavor(IndicationFlavor flavor)
        {
            var indications = await GetAllIndications(item => item.Flavor == flavor);
            // The cache is reset before the delete, whether or not any rows were found.
            _indications = null;
            if (indications.Any())
            {
                await MainConnection.DeleteItems(indications);
            }
        }

        public async Task MarkAllIndicationsOfFlavorAsOpened(IndicationFlavor flavor)
        {
            var indications = await GetAllIndications(item => item.Flavor == flavor);
            _indications = null;
            if (indications.Any())
            {
                foreach (var indication in indications)
                {
                    await MarkAsOpened(indication);
                }
            }
        }

        /// <summary>
        /// A non-aggregate item is dismissed by storing a UserMessageAllocation for the current
        /// user. DoLoadPendingIndications hides indications whose Id matches such an allocation. An
        /// aggregate entry has no stored row of its own, so dismissing it dismisses all the rows of
        /// its flavor.
        /// </summary>
        public async void SetItemRemoved(Indication item)
        {
            if (item.Aggregate)
            {
                await SetAggregateItemRemoved(item.Flavor);
            }
            else
            {
                var userMessageAllocation = new UserMessageAllocation(item, _userService.CurrentUser);
                await MainConnection.UpdateItem(userMessageAllocation);
            }

            // The cache is reset only after the awaited write has finished.
            _indications = null;
        }

        private async Task SetAggregateItemRemoved(IndicationFlavor flavor)
        {
            var expression = (Expression<Func<Indication, bool>>)(indication => indication.Flavor == flavor);
            var allocations = new List<UserMessageAllocation>();
            // Open orders and open seminar orders are dismissed together. Dismissing either
            // aggregate entry therefore hides both flavors.
            if (flavor == IndicationFlavor.OpenOrder || flavor == IndicationFlavor.OpenSeminarOrder)
                expression = indication => indication.Flavor == IndicationFlavor.OpenOrder || indication.Flavor == IndicationFlavor.OpenSeminarOrder;

            var indications = await GetAllIndications(expression);
            foreach (var indication in indications)
            {
                var userMessageAllocation = new UserMessageAllocation(indication, _userService.CurrentUser);
                allocations.Add(userMessageAllocation);
            }

            await MainConnection.UpdateItems(allocations);
        }

        public async Task InsertOrUpdateVersionUpdateIndication(string version, DateTime due, DateTime? end)
        {
            // Only one stored Update indication is looked up. Its Id, or null if there is none, is
            // carried into the new object, so repeated calls reuse that Id.
            var localIndication = await MainConnection.GetItem<Indication>(item => item.Flavor == IndicationFlavor.Update);

            var indication = new Indication
            {
                Id = localIndication?.Id,
                Aggregate = false,
                Completed = false,
                Creator = _userService.CurrentUser,
                CreatorId = 
                _userService.CurrentUser.DistrictId,
                DueTimestamp = due,
                EndTime = end,
                Flavor = IndicationFlavor.Update,
                SyncStatus = SynchronizationStatus.Ok,
                ObjectTitle = version,
                ObjectReference = version
            };
            await SaveIndication(indication);
        }

        /// <summary>
        /// checks whether the latest update indication is still in its update timespan,
        /// i.e. if its end time is not later than the current time it will return false
        /// </summary>
        /// <returns> if current time is in update timespan </returns>
        public async Task<bool> CheckUpdateVersionIndication()
        {
            var updateIndication = await MainConnection.GetItem<Indication>(item => item.Flavor == IndicationFlavor.Update);
            if (updateIndication != null && updateIndication.EndTime != null)
            {
                // If the end time equals now exactly, the result is false.
                return updateIndication.EndTime.Value.CompareTo(DateTime.Now) > 0;
            }

            return false;
        }


        public async Task<string> GetLastUpdateVersionInfo()
        {
            var updateIndication = await MainConnection.GetItem<Indication>(item => item.Flavor == IndicationFlavor.Update);
            return updateIndication?.ObjectReference;
        }

        public async Task RemoveUpdateIndication()
        {
            // All Update rows are deleted, not only the one that GetItem would return.
            var indications = await MainConnection.GetTable<Indication>(item => item.Flavor == IndicationFlavor.Update);
            if(indications != null)
               await MainConnection.DeleteItems(indications);

            _indications = null;
        }

        public void ClearIndications()
        {
            _indications = null;
        }

        public async Task GetAllMessages()
        {
            // Each user message is mirrored as an Appointment indication whose object reference is
            // the message Id as a string.
            var userMessages = await MainConnection.GetTable<UserMessage>();

            if (userMessages == null)
                return;

            foreach (var item in userMessages)
            {
                // Both bounds are exclusive and the check uses UTC. A message at exactly its start
                // or expiration instant counts as inactive, so its indication is marked completed.
                if (DateTime.UtcNow > item.StartDate && DateTime.UtcNow < item.ExpirationDate)
                {
                    await UpdateIndication(IndicationFlavor.Appointment, item.Id.ToString(), false, item.Title, item.Message);
                }
                else
                {
                    await UpdateIndication(IndicationFlavor.Appointment, item.Id.ToString(), true, item.Title, item.Message);
                }
            }
        }

        #endregion // IUserIndicationService Implementation

        #region Private Methods

        private async Task<IEnumerable<Indication>> DoLoadPendingIndications(Expression<Func<Indication, bool>> func = null)
        {
            // This repeats the cache check in LoadPendingIndications, so callers of either method
            // get the cached list for an unfiltered call.
            if (func == null && _indications != null)
                return _indications;

            // These are the current user's dismissals. Their IndicationId is compared with each
            // indication's Id as a string.
            var userDismissedMessages = await MainConnection.GetTable<UserMessageAllocation>(i => i.UserId == _userService.CurrentUser.DistrictId);

            // The filters run in order: not completed and not dismissed; an Update, undated, or
            // due soon; creator readable or absent. Then the titles are rewritten for display. The
            // query stays deferred until it is enumerated below.
            var indications = (await GetAllIndications(func))
                             .Where(i => i.Completed == false && 
                                         userDismissedMessages.Any(x=> x.IndicationId == i.Id.ToString()) == false)
                             .Where(i => i.Flavor == IndicationFlavor.Update || i.DueTimestamp == null || IsNearFuture(i.DueTimestamp.Value))
                             .Where(i => _userService.UserCanReadUserData(i.CreatorId, null) != false || i.CreatorId == null)
                             .Select(PrepareIndicationForDisplay);

            if (_appConfiguration.AggregateSimilarUserIndicationsOnDashboard)
            {
                // Update items end up in both lists, but AggregateSimilarIndications has no case
                // for Update and drops them. They come back once through the concat, so each
                // Update appears once and is never merged.
                var l = indications as IList<Indication> ?? indications.ToList();
                var indicationsWithoutAppointment = l.Where(i => i.Flavor != IndicationFlavor.Appointment);
                var indicationsWithAppointment = l.Where(i => i.Flavor == IndicationFlavor.Appointment || i.Flavor == IndicationFlavor.Update);

                indications = indicationsWithoutAppointment;

                indications = AggregateSimilarIndications(indications);

                indications = indications.Concat(indicationsWithAppointment);
            }

            // Sorting uses the numeric order of the IndicationFlavor values. A second readability
            // check, called with a true third argument, runs on the final entries, including
            // aggregates, which have no creator and pass. ToList fixes the result, so the warning
            // flag set below stays on the cached objects.
            indications = indications.OrderBy(item => item.Flavor).Where(item => string.IsNullOrWhiteSpace(item.CreatorId) || _userService.UserCanReadUserData(item.CreatorId, null, true)).ToList();

            var update = indications.FirstOrDefault(item => item.Flavor == IndicationFlavor.Update);
            if (update != null)
                update.ShowWarning = update.DueTimestamp != null && update.DueTimestamp.Value.CompareTo(DateTime.Now) <= 0;

            if (func == null)
            {
                // Only unfiltered results are cached, so a filtered call never replaces the full
                // list.
                _indications = indications;
            }

            return indications;
        }

        private bool IsNearFuture(DateTime timestamp)
        {
            // The difference is measured in fractional days against local time, and overdue items
            // pass. Due in 3 days gives 3 < 7 and passes; due 2 days ago gives -2 and passes; due
            // in 10 days fails.
            return timestamp.Subtract(DateTime.Now).TotalDays < NearFutureDays;
        }

        private Indication PrepareIndicationForDisplay(Indication indication)
        {
            // When Message is already set, the indication is returned untouched.
            if (indication.Message != null)
            {
                return indication;
            }

            var indicationId = indication.ObjectReference;
            // These two locals hold swapped fields: objectTitle receives UserMessage. The
            // holiday-request texts below therefore insert the user message text.
            var objectTitle = indication.UserMessage;
            var userMessage = indication.ObjectTitle;

            // The title is overwritten in place on the entity. Flavors with no case keep their
            // stored title.
            switch (indication.Flavor)
            {
                case IndicationFlavor.Update:
                    if (indication.EndTime != null)
                    {
                        indication.ObjectTitle = "Das Update (" + indication.ObjectTitle + ") muss bis zum " + indication.EndTime.Value.ToString("dd.MM.yyyy HH:mm") + " durchgeführt werden.";
                    }
                    else
                    {
                        indication.ObjectTitle = "Das Update (" + indicationId + ") muss durchgeführt werden.";
                    }
                    break;
                case IndicationFlavor.OpenOrder:
                    indication.ObjectTitle = "Der Auftrag " + indicationId + " ist noch offen";
                    break;
                case IndicationFlavor.MissingTourAllocation:
                    indication.ObjectTitle = "Dem Kunden " + indicationId + " wurde noch keine Tour zugewiesen";
                    break;
                case IndicationFlavor.MissingCustomerState:
                    indication.ObjectTitle = "Dem Kunden " + indicationId + " wurde noch kein Status zugewiesen";
                    break;
                case IndicationFlavor.Appointment:
                {
                    // The prefix is added only if it is missing, so preparing the same object
                    // twice does not double it.
                    indication.ObjectTitle = indication.ObjectTitle != null && !indication.ObjectTitle.Contains("Hinweis: ") ? "Hinweis: " + indication.ObjectTitle : indication.ObjectTitle;
                    break;
                }
                case IndicationFlavor.HasToDecideHolidayRequest:
                    indication.ObjectTitle = "Der Urlaubsantrag " + objectTitle + " muss noch entschieden werden";
                    break;
                case IndicationFlavor.PendingHolidayRequest:
                    indication.ObjectTitle = "Über den Urlaubsantrag " + objectTitle + " wurde noch nicht entschieden";
                    break;
                case IndicationFlavor.DecidedHolidayRequest:
                    indication.ObjectTitle = "Über den Urlaubsantrag " + objectTitle + " wurde entschieden";
                    break;
                case IndicationFlavor.OpenSeminarOrder:
                    indication.ObjectTitle = "Die Seminarbestellung " + indicationId + " ist noch offen";
                    break;
            }

            return indication;
        }

        private IEnumerable<Indication> AggregateSimilarIndications(IEnumerable<Indication> allIndications)
        { 
            var res = new List<Indication>();

            // Groups are built per flavor. Only the listed flavors are kept, and a group of any
            // other flavor is dropped from the result.
            foreach (var group in allIndications.ToLookup(i => i.Flavor))
            {
                switch (group.Key)
                {
                    case IndicationFlavor.Appointment:
                        res.Add(TakeSingleOrAggregate(group, ""));
                        break;
                    case IndicationFlavor.MissingCustomerState:
                        res.Add(TakeSingleOrAggregate(group, "{0} Kunden ohne Status"));
                        break;
                    case IndicationFlavor.MissingTourAllocation:
                        res.Add(TakeSingleOrAggregate(group, "{0} Kunden ohne Tour"));
                        break;
                    case IndicationFlavor.OpenOrder:
                        res.Add(TakeSingleOrAggregate(group, "{0} Aufträge sind offen"));
                        break;
                    case IndicationFlavor.OpenSeminarOrder:
                        res.Add(TakeSingleOrAggregate(group, "{0} Seminarbestellungen sind offen"));
                        break;
                    case IndicationFlavor.HasToDecideHolidayRequest:
                        res.Add(TakeSingleOrAggregate(group, "{0} Urlaubsänträge müssen entschieden werden"));
                        break;
                    case IndicationFlavor.PendingHolidayRequest:
                        res.Add(TakeSingleOrAggregate(group, "{0} Urlaubsänträge sind offen"));
                        break;
                    case IndicationFlavor.DecidedHolidayRequest:
                        res.Add(TakeSingleOrAggregate(group, "{0} Urlaubsänträge wurden entschieden"));
                        break;
                }
            }

            return res;
        }

        private Indication TakeSingleOrAggregate(IEnumerable<Indication> indications, string pluralMessage)
        {
            var indicationsArray = indications as Indication[] ?? indications.ToArray();

            // A lookup group is never empty, so fst is never null here.
            var count = indicationsArray.Count();
            var fst = indicationsArray.FirstOrDefault();

            // A group of one is returned as the original indication. Larger groups become a new
            // unsaved indication with no Id, marked Aggregate, whose title fills in the count; for
            // example, three open orders give "3 Aufträge sind offen". The opened state is copied
            // from the first member only.
            var res = count != 1
                ? new Indication
                {
                    Aggregate = true, 
                    Flavor = fst.Flavor,
                    ObjectTitle = string.Format(pluralMessage, count),
                    HasBeenOpened = fst.HasBeenOpened
                }
                : fst;

            return res;
        }
        #endregion // Private Methods
    }
}

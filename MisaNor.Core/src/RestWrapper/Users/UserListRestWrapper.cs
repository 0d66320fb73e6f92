using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Users
{
    /// <summary>
    /// Maps the "users" endpoint: the sales reps and their sales managers. The list always comes
    /// complete, so it is fetched without version or cursor.
    /// </summary>
    [Endpoint("users")]
    [Name("Benutzer")]
    public class UserListRestWrapper : BaseRestWrapper<User>
    {
        [JsonProperty("users")]
        public List<User> Users { get; set; }

        /// <summary>
        /// A known user (same DistrictId) only takes the fields the server sends, so its local
        /// address, car, region and allocations stay; an unknown user is added as received. The
        /// user's district and region are kept too.
        /// </summary>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            var success = true;
            var totalWatch = Stopwatch.StartNew();

            if (Users == null)
                return true;

            var step = 0;
            foreach (var user in Users)
            {
                if (SynchronizationService.CancelSync)
                {
                    Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                    return success;
                }

                try
                {
                    var localUser = await connection.GetItem<User>(item => item.DistrictId == user.DistrictId);
                    if (localUser != null)
                    {
                        localUser.PersonId = user.PersonId;
                        localUser.PersonalCustomerId = user.PersonalCustomerId;
                        localUser.SalesManagerId = user.SalesManagerId;
                    }
                    else if (user.Car != null)
                    {
                        // The received car is stored first, so that the new user can point to it.
                        await connection.UpdateItem(user.Car);
                        user.CarId = user.Car.Id;
                    }
                    await connection.UpdateItem(localUser ?? user);
                    // Each user is a sales district in a region; customers, tours and new customers
                    // name them by id.
                    await connection.UpdateItem(new District { Id = user.DistrictId });
                    if (user.Region != null) await connection.UpdateItem(user.Region);

                    synchronizationService.SendProgressNotification<UserListRestWrapper>(new SynchronizationEventArgs("Benutzer", ++step, Users.Count, true));
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    success = false;
                }
            }

            totalWatch.Stop();
            totalWatch.Log();

            return success;
        }
    }
}

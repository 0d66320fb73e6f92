/*
 * Removes the location connections tied to a location whenever a customer or a location is
 * reported deleted through the messenger, and saves or queries locations in the main database. The
 * constructor subscribes both handlers. Both handlers funnel into one routine that deletes every
 * connection referencing the location on either side.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Models.Common;
using Prinonor.Common.Sqlite.Extensions;
using Prinonor.Common.Sqlite.Services;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Tours
{
    public class LocationService : DatabaseAware, ILocationService
    {
        /// <summary>
        /// Holding the subscription tokens in fields keeps both messenger subscriptions tied to
        /// this service's lifetime.
        /// </summary>
        MvxSubscriptionToken _locationToken;
        MvxSubscriptionToken _customerToken;

        public LocationService(IDatabaseConnectionService connectionService, IMvxMessenger messenger)
            : base(connectionService)
        {
            _customerToken = messenger.Subscribe<ItemDeleted<Models.Customers.Customer>>(OnCustomerDeleted);
            _locationToken = messenger.Subscribe<ItemDeleted<Location>>(OnLocationDeleted);
        }

        private async void OnCustomerDeleted(ItemDeleted<Models.Customers.Customer> obj)
        {
            var customer = obj.Item;
            // A customer without an address has no location, so there are no connections to
            // remove.
            if (customer == null || customer.Address == null) return;

            await DeleteLocationConnections(customer.Address.Location);
        }

        private async void OnLocationDeleted(ItemDeleted<Location> obj)
        {
            await DeleteLocationConnections(obj.Item);
        }

        private async Task DeleteLocationConnections(Location location)
        {
            if (location == null) return;

            // Copies the id into a local so the query predicate compares against a plain captured
            // value.
            var locationId = location.Id;
            // Matches either endpoint, so deleting location 7 removes both connection (7, 3) and
            // connection (5, 7).
            var locationConnections = await MainConnection.GetAllAsync<LocationConnection>(item => item.FirstLocationId == locationId || item.SecondLocationId == locationId);
            await MainConnection.DeleteItems(locationConnections);
        }

        public async Task SaveLocation(Location location)
        {
            await MainConnection.UpdateItem(location);
        }

        public async Task SaveLocations(List<Location> locations)
        {
            await MainConnection.UpdateItems(locations);
        }

        public async Task<List<Location>> GetAllLocations(global::System.Linq.Expressions.Expression<global::System.Func<Location, bool>> func = null)
        {
            return await MainConnection.GetTable(func, false, false);
        }
    }
}

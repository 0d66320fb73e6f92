/*
 * Fills a customer's District and SalesRegion properties from the SQLite row whose Id matches the
 * stored foreign key.
 */
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Users;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Extensions.Models.Customers
{
    public static class CustomerExtensions
    {
        public static async Task<bool> LoadDistrict(this Customer customer, SQLiteAsyncConnection connection)
        {
            if (customer?.DistrictId == null)
            {
                return false;
            }
            customer.District = await connection.GetItem<District>(item => item.Id == customer.DistrictId);
            // The result reports whether an id was present, not whether a row was found. District
            // may therefore be null even though true is returned.
            return customer.DistrictId != null;
        }

        public static async Task<bool> LoadRegion(this Customer customer, SQLiteAsyncConnection connection)
        {
            if (customer?.SalesRegionId == null)
            {
                return false;
            }
            customer.SalesRegion = await connection.GetItem<Region>(item => item.Id == customer.SalesRegionId);
            return customer.SalesRegionId != null;
        }
    }
}

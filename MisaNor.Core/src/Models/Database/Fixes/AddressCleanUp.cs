using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Services.Database;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Utils;
using MvvmCross;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.Models.Database.Fixes
{
    /// <summary>
    /// Fix Class to clean up unused addresses/locations which are not referenced anymore
    /// but still in database table
    /// </summary>
    public class AddressCleanUp : IFixingClass
    {
        /// <summary>
        /// Key represents the key of this class in the fixing_database
        /// </summary>
        public const string Key = "address_cleanup";

        /// <summary>
        /// description of this fixclass which can be used in user interface (ie show progress)
        /// </summary>
        public const string Description = "Datenbank Reinigung";

        #region private static methods

        /// <summary>
        /// gets all types from MisaNor.Core Assembly which has any property with ForeignKeyAttribute for Address
        /// </summary>
        /// <returns></returns>
        private static Task<List<Type>> GetAddressTypes()
        {
            // Reflection over all model types runs on a worker task so the caller is not blocked.
            return Task.Factory.StartNew(() =>
            {
                var types = ModelsDiscovery.Discover(Core.Assembly);
                var forFind = types as List<Type> ?? types.ToList();
                var foundedTypes = new List<Type>();
                foreach (var type in forFind)
                {
                    var propertyInfos = type.GetProperties();
                    foreach (var propertyInfo in propertyInfos)
                    {
                        var attributes = propertyInfo.GetCustomAttributes<ForeignKeyAttribute>().ToList();
                        // Types with several foreign keys to Address are added once per matching
                        // property, so the result can hold duplicates; the table is then scanned
                        // again, which costs time but removes nothing more.
                        if (attributes == null || !attributes.Any())
                        {
                            continue;
                        }
                        var address = attributes.FirstOrDefault(item => item.ForeignType == typeof(Address));
                        if (address != null)
                        {
                            foundedTypes.Add(type);
                        }
                    }
                }

                return foundedTypes;
            });
        }

        /// <summary>
        /// returns Address Property Name on given Type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static Task<string> GetAddressKeyName(Type type)
        {
            return Task.Factory.StartNew(() =>
            {
                var properties = type.GetProperties();
                foreach (var property in properties)
                {
                    // GetCustomAttribute throws if a property carries more than one
                    // ForeignKeyAttribute; only the first property pointing to Address is used.
                    var attribute = property.GetCustomAttribute<ForeignKeyAttribute>();
                    if (attribute == null || attribute.ForeignType != typeof(Address))
                    {
                        continue;
                    }

                    return property.Name;
                }

                // Empty result means the type has no Address key; Fix skips such types.
                return string.Empty;
            });
        }

        /// <summary>
        /// returns the given value as an escaped sql string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToSqlLiteral(string value)
        {
            // Ids are kept as quoted literals so they can be joined straight into IN (...)
            // clauses; a quote inside becomes two quotes, e.g. ab'c becomes 'ab''c'.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// check which ids are still in use, and remove all unused ids from list of adddressIds
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="connectionWithLock"></param>
        /// <param name="addressIds"></param>
        /// <returns></returns>

        private Task<List<string>> GetAddressIds(string sql, SQLiteConnectionWithLock connectionWithLock,
            List<string> addressIds)
        {
            return Task.Run(() =>
            {
                // Returns the list itself when it is null or empty, so callers must handle a null
                // result.
                if (addressIds == null || !addressIds.Any()) return addressIds;
                var statement = SQLite.SQLite3.Prepare2(connectionWithLock.Handle, sql);
                while (SQLite.SQLite3.Step(statement) == SQLite.SQLite3.Result.Row)
                {
                    // Referenced ids are quoted the same way as in GetAllAddressIds; otherwise
                    // Remove would never find a match.
                    var id = ToSqlLiteral(SQLite.SQLite3.ColumnText16(statement, 0));
                    addressIds.Remove(id);
                }
                // The prepared statement must be finalized even when no rows come back, or the
                // handle leaks.
                SQLite.SQLite3.Finalize(statement);
                return addressIds;
            });
        }

        /// <summary>
        /// Read all AddressIds from DB
        /// </summary>
        /// <param name="connectionWithLock"></param>
        /// <returns></returns>

        private static Task<List<string>> GetAllAddressIds(SQLiteConnectionWithLock connectionWithLock)
        {
            return Task.Run(() =>
            {
                var map = connectionWithLock.GetMapping(typeof(Address));
                var sql = "SELECT Id from " + map.TableName;
                var statement = SQLite.SQLite3.Prepare2(connectionWithLock.Handle, sql);
                var ids = new List<string>();
                while (SQLite.SQLite3.Step(statement) == SQLite.SQLite3.Result.Row)
                {
                    // The list holds every address id; each referencing table later removes the
                    // ids it still uses.
                    ids.Add(ToSqlLiteral(SQLite.SQLite3.ColumnText16(statement, 0)));
                }
                SQLite.SQLite3.Finalize(statement);
                return ids;
            });
        }
        /// <summary>
        /// select all locationIds which are unused
        /// </summary>
        /// <param name="connectionWithLock"></param>
        /// <param name="addressIds"></param>
        /// <returns></returns>
        private Task<List<string>> GetLocationIds(SQLiteConnectionWithLock connectionWithLock, List<string> addressIds)
        {
            return Task.Run(() =>
            {
                var map = connectionWithLock.GetMapping(typeof(Address));
                // An empty list would produce IN (), which SQLite rejects; the caller only gets
                // here with at least one id.
                var ids = string.Join(",", addressIds);
                var sql = "SELECT LocationId FROM " + map.TableName + " WHERE Id in (" + ids + ")";
                var statement = SQLite.SQLite3.Prepare2(connectionWithLock.Handle, sql);
                var locationIds = new List<string>();
                while (SQLite.SQLite3.Step(statement) == SQLite.SQLite3.Result.Row)
                {
                    locationIds.Add(ToSqlLiteral(SQLite.SQLite3.ColumnText16(statement, 0)));
                }
                SQLite.SQLite3.Finalize(statement);
                return locationIds;
            });
        }
        /// <summary>
        /// Delete  unused Items from db
        /// </summary>
        /// <param name="connectionWithLock"></param>
        /// <param name="ids"></param>
        /// <param name="type"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>

        private Task DeleteItems(SQLiteConnectionWithLock connectionWithLock, List<string> ids, Type type, string propertyName)
        {
            return Task.Run(() =>
           {
               var map = connectionWithLock.GetMapping(type);
               var idsToDelete = string.Join(",", ids);
               // propertyName is joined into the SQL unquoted, so it must be a real column name.
               var sql = "DELETE FROM " + map.TableName + " WHERE " + propertyName + " in (" + idsToDelete + ")";

               var statement = SQLite.SQLite3.Prepare2(connectionWithLock.Handle, sql);
               // DELETE returns no rows; stepping once runs it, and the loop ends on Done.
               while (SQLite.SQLite3.Step(statement) == SQLite.SQLite3.Result.Row)
               {
                   //nothing to do here
               }


               SQLite.SQLite3.Finalize(statement);
           });
        }

        /// <summary>
        /// deletes unused locations and addresses directly from Database
        /// </summary>
        /// <param name="connectionWithLock"></param>
        /// <param name="addressIds"></param>
        /// <returns></returns>
        private async Task DeleteAddresses(SQLiteConnectionWithLock connectionWithLock, List<string> addressIds)
        {
            // Location ids must be read before the addresses are deleted, because they come from
            // the address rows.
            var locationIds = await GetLocationIds(connectionWithLock, addressIds);
            Logger.Info(
                $"Deleting {addressIds.Count} unused addresses and {locationIds.Count} unused locations.");
            // Locations first, then addresses, so no address remains pointing at a removed
            // location.
            await DeleteItems(connectionWithLock, locationIds, typeof(Location), "Id");
            await DeleteItems(connectionWithLock, addressIds, typeof(Address), "Id");
        }

        #endregion
        /// <summary>
        /// Implementation of Fix interface for fixing DB
        /// </summary>
        /// <param name="step"></param>
        /// <param name="maxSteps"></param>
        /// <param name="asyncConnection"></param>
        /// <param name="connectionWithLock"></param>
        /// <returns></returns>
        public async Task<bool> Fix(int step, int maxSteps, Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection asyncConnection = null, SQLiteConnectionWithLock connectionWithLock = null)
        {
            // Only the locked connection is used here; asyncConnection is ignored.
            SimpleContracts.RequiresNotNull(connectionWithLock, nameof(connectionWithLock));
            var service = Mvx.IoCProvider.Resolve<ISynchronizationService>();

            //read all Types which has any property linked to addres table
            var addressTypes = await GetAddressTypes();
            //read all AddressIds from db ...we fill search list with data
            var addressIds = await GetAllAddressIds(connectionWithLock);


            // The incoming step values are replaced: one step per referencing table plus one for
            // the delete, e.g. 3 tables give maxSteps 4.
            step = 0;
            maxSteps = addressTypes.Count + 1; //change because we want sync which tables has unused addresses (Types is same as tables)
            //for each type, we want to check if address is used or not
            foreach (var type in addressTypes)
            {
                service.SendProgressNotification<AddressCleanUp>(new SynchronizationEventArgs(Description, ++step, maxSteps, true));

                var map = connectionWithLock.GetMapping(type);
                var addressName = await GetAddressKeyName(type); //read propertyName from ForeignKeyAttribute..which Property is linked to address

                if (string.IsNullOrWhiteSpace(addressName))
                {
                    continue; //something went wrong
                }

                var addressNames = type.GetProperties()
                    .Where(p => p.GetCustomAttributes<ForeignKeyAttribute>().Any(a => a.ForeignType == typeof(Address)))
                    .Select(p => p.Name).ToList();
                foreach (var keyName in addressNames)
                {
                    // Null keys are excluded because they can never match a quoted id.
                    var sql = "SELECT " + keyName + " FROM " + map.TableName + " WHERE " + keyName + " is not null";

                    addressIds = await GetAddressIds(sql, connectionWithLock, addressIds);
                }
            }

            // Skipping on empty avoids building an empty IN () list.
            if (addressIds.Any())
            {
                //delete unused addresses
                await DeleteAddresses(connectionWithLock, addressIds);
                service.SendProgressNotification<AddressCleanUp>(new SynchronizationEventArgs(Description, ++step, maxSteps, true));

            }

            return true;
        }
    }
}

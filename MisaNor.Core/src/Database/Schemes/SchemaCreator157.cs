/*
 * Rebuilds the CustomerGroup, Customer and Address tables, in that order, through the base
 * RecreateTable helper; the constructor lists the same three types in NeedsToTouchTables.
 */
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator157 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            bool success = await RecreateTable<CustomerGroup>(connection);
            // Because && short-circuits, a false from an earlier step means the later
            // RecreateTable calls are never made; for example, a failed Customer step leaves
            // Address untouched and the method returns false.
            success = success && await RecreateTable<Customer>(connection);
            success = success && await RecreateTable<Address>(connection);

            return success;
        }

        public SchemaCreator157()
        {
            NeedsToTouchTables = new List<Type>()
            {
                typeof(CustomerGroup),
                typeof(Customer),
                typeof(Address)
            };
        }
    }
}

/*
 * Rebuilds the ExtendedCustomerInfo table through the base RecreateTable helper and returns that
 * helper's result as this step's outcome.
 */
using MisaNor.Core.Models.Customers;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator166 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            return await RecreateTable<ExtendedCustomerInfo>(connection);
        }

        public SchemaCreator166()
        {
            // ExtendedCustomerInfo is the single type this step declares.
            NeedsToTouchTables = new List<Type>()
            {
                typeof(ExtendedCustomerInfo)
            };
        }
    }
}

/*
 * Rebuilds the Customer table through the base RecreateTable helper and returns that helper's
 * result as this step's outcome.
 */
using MisaNor.Core.Models.Customers;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator163 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            return await RecreateTable<Customer>(connection);
        }

        public SchemaCreator163()
        {
            // Customer is the only type listed for this step.
            NeedsToTouchTables = new List<Type>()
            {
                typeof(Customer)
            };
        }
    }
}

/*
 * Rebuilds the Order table with the base RecreateTable helper and passes its success flag straight
 * back as this step's result.
 */
using MisaNor.Core.Models.Orders;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator161 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            return await RecreateTable<Order>(connection);
        }

        public SchemaCreator161()
        {
            // Order is the single type this step declares in NeedsToTouchTables.
            NeedsToTouchTables = new List<Type>()
            {
                typeof(Order)
            };
        }
    }
}

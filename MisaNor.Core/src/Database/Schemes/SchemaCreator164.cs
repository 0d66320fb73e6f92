/*
 * Recreates the customer management database view through RecreateView, with an empty
 * NeedsToTouchTables list because no table types are listed for this step.
 */
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Customers;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator164 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            // If EffectiveTables is null, the step returns false and the view stays as it was.
            if (EffectiveTables == null)
                return false;

            var view = new CustomerManagementDbView(null);
            await view.RecreateView(connection);

            return true;
        }

        public SchemaCreator164()
        {
            NeedsToTouchTables = new List<Type>();
        }
    }
}

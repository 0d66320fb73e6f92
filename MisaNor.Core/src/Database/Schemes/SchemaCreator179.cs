/*
 * Rebuilds the HolidayKindElement table through the base RecreateTable helper and returns that
 * helper's result as this step's outcome.
 */
using MisaNor.Core.Models.Holidays;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator179 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            return await RecreateTable<HolidayKindElement>(connection);
        }

        public SchemaCreator179()
        {
            // HolidayKindElement is the only type listed for this step.
            NeedsToTouchTables = new List<Type>()
            {
                typeof(HolidayKindElement)
            };
        }
    }
}

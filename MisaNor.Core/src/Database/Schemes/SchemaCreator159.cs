/*
 * Rebuilds the UserSettings table through the base RecreateTable helper and returns that helper's
 * result as the outcome of this schema step.
 */
using MisaNor.Core.Models.Users;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator159 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            return await RecreateTable<UserSettings>(connection);
        }

        public SchemaCreator159()
        {
            // UserSettings is the only type this step lists.
            NeedsToTouchTables = new List<Type>()
            {
                typeof(UserSettings)
            };
        }
    }
}

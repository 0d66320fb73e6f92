/*
 * Rebuilds the Location table while carrying its rows across, with the LocationCalculated flag of
 * every row cleared before the rows are written back.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator158 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            // The rows are loaded into memory before DropTable runs, because the drop removes them
            // from the database.
            var locations = await connection.GetTable<Location>();
            foreach (var item in locations)
                item.LocationCalculated = false;

            await DropTable<Location>(connection);
            await CreateTable<Location>(connection);
            // The saved list, with the flag reset, goes to UpdateItems against the new table, and
            // true is returned once that completes.
            await connection.UpdateItems(locations);

            return true;
        }

        public SchemaCreator158()
        {
            NeedsToTouchTables = new List<Type>()
            {
                typeof(Location)
            };
        }
    }
}

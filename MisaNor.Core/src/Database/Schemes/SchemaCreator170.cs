/*
 * Rebuilds the TravelReport table while keeping its rows and marks recent ones for
 * synchronization: rows created on or after a fixed cutoff get SyncStatus Inserted, and older rows
 * keep their status.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using System;
using System.Collections.Generic;


namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator170 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            List<TravelReport> travels = await connection.GetTable<TravelReport>();
            DateTime date = new DateTime(2018, 12, 1);
            foreach (TravelReport item in travels)
            {
                // The comparison is inclusive, so a report created exactly at the cutoff's
                // midnight is marked, and one created a second earlier is not.
                if (item.CreationDateTime >= date)
                    item.SyncStatus = SynchronizationStatus.Inserted;
            }

            await DropTable<TravelReport>(connection);
            await CreateTable<TravelReport>(connection);

            // The rows were read before the drop, so this in-memory list is the only copy handed
            // to UpdateItems for the new table.
            await connection.UpdateItems(travels);

            return true;
        }

        public SchemaCreator170()
        {
            NeedsToTouchTables = new List<Type>()
            {
                typeof(TravelReport)
            };
        }
    }
}

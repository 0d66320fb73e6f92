/*
 * Recreates SynchronizationFix, stores the deleted_customer_fix record for DeletedCustomerFix,
 * then recreates SalesStatisticsPersistence. There is no EffectiveTables check, so the step also
 * runs when EffectiveTables is null. If storing the record throws, the error is logged, success
 * becomes false and Debugger.Break is called. The statistics table is still recreated afterwards.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Database.Fixes;
using MisaNor.Core.RestWrapper.Fixes;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator144 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            var success = await RecreateTable<SynchronizationFix>(connection, false);
            try
            {
                var customerFix = new SynchronizationFix("deleted_customer_fix", typeof(DeletedCustomerFix));
                await connection.UpdateItem(customerFix);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                success = false;
                Debugger.Break();
            }
            // The &= keeps any earlier false, while the recreate on the right side always runs.
            success &= await RecreateTable<SalesStatisticsPersistence>(connection, false);
            return success;
        }

        public SchemaCreator144()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<Type>()
            {
                typeof(SalesStatisticsPersistence),
                typeof(SynchronizationFix)
            };
        }
    }
}

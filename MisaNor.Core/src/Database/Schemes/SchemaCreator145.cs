/*
 * Recreates SynchronizationFix and stores the deleted_customer_fix record for DeletedCustomerFix,
 * the same work as the first half of the preceding step, without checking EffectiveTables. If the
 * store throws, the error is logged, the result becomes false and Debugger.Break is called.
 * Otherwise the result is that of the table recreate.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Database.Fixes;
using MisaNor.Core.RestWrapper.Fixes;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator145 : BaseSchemaCreator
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
            return success;
        }

        public SchemaCreator145()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<Type>()
            {
                typeof(SynchronizationFix)
            };
        }
    }
}

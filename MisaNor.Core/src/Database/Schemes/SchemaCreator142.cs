/*
 * Recreates the SynchronizationFix table and then stores a record named deleted_customer_fix that
 * refers to the DeletedCustomerFix type. The record is written only after the table call has
 * finished. If storing the record throws, the message and stack trace are logged, the step reports
 * false and Debugger.Break is called. A false result from the recreate is also passed through as
 * false.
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
    public class SchemaCreator142 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            var success = await RecreateTable<SynchronizationFix>(connection);
            try
            {
                var customerFix = new SynchronizationFix("deleted_customer_fix", typeof(DeletedCustomerFix));
                await connection.UpdateItem(customerFix);
            }
            catch(Exception e)
            {
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                success = false;
                Debugger.Break();
            }
            return success;
        }

        public SchemaCreator142()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>()
            {
                typeof(SynchronizationFix)
            };
        }
    }
}

/*
 * Rebuilds the customer contact report view when EffectiveTables is null or includes that view,
 * and returns the rebuild's result. An exception is logged with its message and stack trace and
 * makes the result false. When the view is excluded, the method returns true without touching the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.DatabaseViews.Reports;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator154 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            var success = true;
            try
            {
                // Skipped when EffectiveTables is set and does not contain the view for this run.
                if (EffectiveTables == null || EffectiveTables.Contains(typeof(CustomerContactReportView)))
                {
                    var view = new CustomerContactReportView(null, null, null);
                    // Unlike the customer view step, this step assigns the RecreateView result to
                    // success, so a false return is passed on.
                    success = await view.RecreateView(connection);
                }
            }
            catch (Exception e)
            {
                success = false;
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
            }

            return success;
        }

        public SchemaCreator154()
        {
            NeedsToTouchTables = new List<Type>
            {
                typeof(CustomerContactReportView)
            };
        }
    }
}

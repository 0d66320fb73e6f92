/*
 * Rebuilds up to four customer database views, each only when EffectiveTables is null or lists
 * that view's type. All rebuilds share one try block, so an exception from any of them skips the
 * views after it. The exception is logged with its message and stack trace, and the method returns
 * false. The constructor fills NeedsToTouchTables with the same four view types.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.DatabaseViews.Customers;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator149 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            // Starts true and changes only in the catch block. The bool results of RecreateView
            // are not read here, so a rebuild that returns false without throwing still leaves
            // success true.
            var success = true;
            try
            {
                // Each view is rebuilt when EffectiveTables is unset or contains it, so a run that
                // narrows the effective set skips the views left out.
                if (EffectiveTables == null || EffectiveTables.Contains(typeof(CustomerAddressView)))
                {
                    // The view is created with a null constructor argument only so RecreateView
                    // can be called on the given connection.
                    var view = new CustomerAddressView(null);
                    await view.RecreateView(connection);
                }
                
                if (EffectiveTables == null || EffectiveTables.Contains(typeof(CustomerGroupView)))
                {
                    var view = new CustomerGroupView(null);
                    await view.RecreateView(connection);
                }
                
                if (EffectiveTables == null || EffectiveTables.Contains(typeof(CustomerManagementDbView)))
                {
                    var view = new CustomerManagementDbView(null);
                    await view.RecreateView(connection);
                }
                
                if (EffectiveTables == null || EffectiveTables.Contains(typeof(CustomerAttributesView)))
                {
                    var view = new CustomerAttributesView(null);
                    await view.RecreateView(connection);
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

        public SchemaCreator149()
        {
            NeedsToTouchTables = new List<System.Type>
            {
                typeof(CustomerAddressView),
                typeof(CustomerAttributesView),
                typeof(CustomerGroupView),
                typeof(CustomerManagementDbView)
            };
        }
    }
}

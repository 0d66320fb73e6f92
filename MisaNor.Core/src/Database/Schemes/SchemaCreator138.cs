/*
 * Drops a combined customer view with raw SQL, then recreates six customer views and finally the
 * UpdateInfo table. If the drop fails, the error is logged under CreateScheme and swallowed, so
 * the later calls still run. The results of the view recreations are ignored. Once EffectiveTables
 * is non-null, only the UpdateInfo call decides the return value.
 */
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Update;
using System;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator138 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;
            try
            {
                // DROP VIEW without IF EXISTS makes SQLite raise an error when the view does not
                // exist, for example on a database that never had it. The catch below turns that
                // error into a log entry instead of aborting the step.
                string oldViewSql = "DROP VIEW view_customers_districts_addresses_locations_shipping_conditions_customer_groups";
                await connection.ExecuteAsync(oldViewSql);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, "CreateScheme");
                Logger.Error(e.StackTrace, "CreateScheme");
            }
            var customerManagementDbView = new CustomerManagementDbView();
            await customerManagementDbView.RecreateView(connection);

            var customerTourAllocationView = new CustomerTourAllocationView();
            await customerTourAllocationView.RecreateView(connection);

            var customerAttributesView = new CustomerAttributesView();
            await customerAttributesView.RecreateView(connection);

            var customerShippingView = new CustomerShippingView();
            await customerShippingView.RecreateView(connection);

            var customerGroupView = new CustomerGroupView();
            await customerGroupView.RecreateView(connection);

            var customerAddressView = new CustomerAddressView();
            await customerAddressView.RecreateView(connection);

            return await RecreateTable<UpdateInfo>(connection);
        }

        public SchemaCreator138()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>()
            {
                typeof(UpdateInfo)
            };
        }
    }
}

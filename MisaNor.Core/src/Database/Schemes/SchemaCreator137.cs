/*
 * Recreates three customer views in sequence: management, tour allocation and attributes. It needs
 * EffectiveTables to be non-null, declares no tables to touch, and returns true without checking
 * the results of the RecreateView calls.
 */
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.DatabaseViews.Customers;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator137 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            var customerManagementDbView = new CustomerManagementDbView();
            await customerManagementDbView.RecreateView(connection);

            var customerTourAllocationView = new CustomerTourAllocationView();
            await customerTourAllocationView.RecreateView(connection);

            var customerAttributesView = new CustomerAttributesView();
            await customerAttributesView.RecreateView(connection);

            return true;
        }

        public SchemaCreator137()
        {
            // The list is empty because the step only recreates views.
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>();
        }
    }
}

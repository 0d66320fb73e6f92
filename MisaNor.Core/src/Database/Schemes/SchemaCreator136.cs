/*
 * Recreates CustomerAddressView and declares no tables to touch. It returns false when
 * EffectiveTables is null and true otherwise, whatever the view call returns.
 */
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.DatabaseViews.Customers;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator136 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            var customerAddressView = new CustomerAddressView();
            await customerAddressView.RecreateView(connection);

            return true;
        }

        public SchemaCreator136()
        {
            // The list is empty because this step changes a view and no model table.
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>();
        }
    }
}

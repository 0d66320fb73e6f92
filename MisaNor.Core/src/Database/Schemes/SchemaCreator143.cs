/*
 * Recreates CustomerAddressView and returns whether that succeeded, or false when EffectiveTables
 * is null. Unlike the other view-only steps, its NeedsToTouchTables list is not empty but names
 * the view type itself.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.DatabaseViews.Customers;
using Prinonor.Common.Sqlite.Database;
namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator143 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            var customerAddressView = new CustomerAddressView();
            return await customerAddressView.RecreateView(connection);
        }

        public SchemaCreator143()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<Type>()
            {
                typeof(CustomerAddressView)
            };
        }
    }
}

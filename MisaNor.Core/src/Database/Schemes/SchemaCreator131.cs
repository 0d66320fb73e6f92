/*
 * Migration step that rebuilds the ShoppingCartItemSeminar and ShoppingCartItemConsultantUse
 * tables from their current mappings, carrying the existing rows over.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator131 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (this.EffectiveTables == null) return false;

            var success = true;
            
            success = await this.RecreateTable<ShoppingCartItemSeminar>(connection);
            
            // The recreate call is evaluated before success, so both tables are always attempted,
            // and a failure of either makes the step return false.
            success = await this.RecreateTable<ShoppingCartItemConsultantUse>(connection) && success;

            return success;
        }

        public SchemaCreator131()
        {
            this.NeedsToTouchTables = new List<Type>
            {
                typeof(ShoppingCartItemSeminar),
                typeof(ShoppingCartItemConsultantUse),
            };
        }
    }
}

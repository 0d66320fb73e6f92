/*
 * Recreates the BillMedia, OrderSeminar and PendingSeminarOrder tables and returns true only if
 * all three calls succeed. It returns false without changes when EffectiveTables is null.
 */
using System;
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator140 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            var success = await RecreateTable<BillMedia>(connection);
            // The bool &= operator always evaluates its right side, so a failed earlier table does
            // not stop the remaining tables from being recreated, and any earlier false stays
            // false.
            success &= await RecreateTable<OrderSeminar>(connection);
            success &= await RecreateTable<PendingSeminarOrder>(connection);
            return success;
        }

        public SchemaCreator140()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>()
            {
                typeof(BillMedia), typeof(OrderSeminar), typeof(PendingSeminarOrder)
            };
        }
    }
}

/*
 * Recreates the OrderSeminar table and returns that call's result directly, with OrderSeminar as
 * the only type listed in NeedsToTouchTables.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator156 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
            => await RecreateTable<OrderSeminar>(connection);

        public SchemaCreator156()
        {
            NeedsToTouchTables = new List<System.Type>
            {
                typeof(OrderSeminar)
            };
        }
    }
}

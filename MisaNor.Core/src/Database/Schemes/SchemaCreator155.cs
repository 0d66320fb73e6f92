/*
 * Recreates the Order table and returns that call's result as the step's success, listing Order as
 * the only type touched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator155 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
            => await RecreateTable<Order>(connection);

        public SchemaCreator155()
        {
            NeedsToTouchTables = new List<System.Type>
            {
                typeof(Order)
            };
        }
    }
}

/*
 * Rebuilds the customer management view on every run, sends one progress event and returns the
 * rebuild's result; the step is mandatory and lists no tables.
 */
using System.Threading.Tasks;
using MisaNor.Core.DatabaseViews.Customers;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator153 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            // NeedsToTouchTables is empty, so maxSteps evaluates to 8 and the single event reports
            // step 0 of 8.
            uint maxSteps = (uint) (NeedsToTouchTables.Count + 8);
            uint step = 0;

            var success = await new CustomerManagementDbView(null).RecreateView(connection);
            SendEvent(step++, maxSteps, success);

            return success;
        }

        public SchemaCreator153()
        {
            IsMandatory = true;
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>();
        }
    }
}

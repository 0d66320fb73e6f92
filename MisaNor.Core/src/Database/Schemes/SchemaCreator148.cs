/*
 * Recreates the phone use and phone address allocation tables, attempting both even if the first
 * fails. It then saves a SynchronizationFix record keyed "phone_number_fix" that refers to the
 * PhoneNumberFix type. The returned flag covers only the two table recreations, not the saved
 * record.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Database.Fixes;
using MisaNor.Core.RestWrapper.Fixes;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator148 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            var success = await RecreateTable<PhoneUseAllocation>(connection, false);
            // The recreate call sits left of && so it runs even when the first one failed; success
            // ends true only if both calls return true.
            success = await RecreateTable<PhoneAddressAllocation>(connection, false) && success;
            var customerFix = new SynchronizationFix("phone_number_fix", typeof(PhoneNumberFix));
            await connection.UpdateItem(customerFix);

            return success;
        }

        public SchemaCreator148()
        {
            NeedsToTouchTables = new List<System.Type>
            {
                typeof(PhoneAddressAllocation),
                typeof(PhoneUseAllocation)
            };
        }
    }
}

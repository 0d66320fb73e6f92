/*
 * Recreates the three holiday tables and then deletes every Indication whose Flavor is one of the
 * three holiday-request flavors. It returns false only when EffectiveTables is null. The results
 * of the recreate and delete calls are ignored, so otherwise the step reports true.
 */
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Users;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator135 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            await RecreateTable<HolidayKindElement>(connection, false);
            await RecreateTable<HolidayRequest>(connection, false);
            await RecreateTable<HolidayCancellation>(connection, false);

            // One query selects the decided, to-decide and pending holiday request indications, so
            // indications of any other flavor stay in the table.
            var holidayIndications = await connection.GetTable<Indication>(item => item.Flavor == IndicationFlavor.DecidedHolidayRequest ||
                                                                                   item.Flavor == IndicationFlavor.HasToDecideHolidayRequest ||
                                                                                   item.Flavor == IndicationFlavor.PendingHolidayRequest);

            await connection.DeleteItems(holidayIndications);

            return true;
        }

        public SchemaCreator135()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>()
            {
                typeof(HolidayKindElement),typeof(HolidayRequest),typeof(HolidayCancellation)

            };
        }
    }
}

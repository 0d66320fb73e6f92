/*
 * Renames the customer attribute name with Id 2 and deletes every CustomerAttribute row that uses
 * that name Id. It is skipped with true when EffectiveTables is null or does not contain
 * CustomerAttribute. It fails with false, before anything is changed, when no name with Id 2
 * exists.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator146 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null || !EffectiveTables.Contains(typeof(CustomerAttribute)))
            {
                return true;
            }
            var attributeName = await connection.GetItem<CustomerAttributeName>(item => item.Id == 2);

            if(attributeName == null)
            {
                return false;
            }
            attributeName.Name = "B2B-Registrierung";
            // The rename is stored before the deletion runs, so if the delete fails the new name
            // stays in place.
            await connection.UpdateItem(attributeName);

            await connection.DeleteItems<CustomerAttribute>(item => item.AttributeNameId == 2);
            return true;
        }

        public SchemaCreator146()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<Type>()
            {
                typeof(CustomerAttributeName)
            };
        }
    }
}

/*
 * Migration step that, for every order with more than one bill, sets the order's TotalPriceValue
 * to the sum of its bills' amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator133 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (this.EffectiveTables == null) return false;

            var success = true;

            // Returns only orders with at least two bills, each mapped to a Bill holding the
            // OrderId and the summed amount; for example, bills of 10 and 15 on one order yield
            // 25.
            var sql = "select sum(totalAmountvalue) as TotalAmountValue, OrderId from bills group by orderid having count(*) > 1";
            var bills = await connection.QueryAsync<Bill>(sql);

            uint step = 0;
            uint maxSteps = (uint)bills.Count;

            var orders = new List<Order>();

            foreach (var bill in bills)
            {
                // Reports sub-step progress from 1 up to the number of grouped orders.
                this.SendEvent(++step, maxSteps);
                
                var order = await connection.GetItem<Order>(item => item.Id == bill.OrderId);

                // Orders that no longer exist are skipped.
                if (order == null)
                {
                    continue;
                }

                order.TotalPriceValue = bill.TotalAmountValue;
                orders.Add(order);

            }

            // All changed orders are written together after the loop.
            await connection.UpdateItems(orders);

            return success;
        }

        public SchemaCreator133()
        {
            // Claims no tables, so EffectiveTables stays empty; CreateScheme does not read it.
            this.NeedsToTouchTables = new List<Type>();
        }
    }
}

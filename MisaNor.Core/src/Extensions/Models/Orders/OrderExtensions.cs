using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Extensions.Models.Orders
{
    public static class OrderExtensions
    {
        /// <summary>
        ///     LoadsShoppingCartItems
        /// </summary>
        /// <param name="order" type="MisaNor.Core.Models.Orders.Order">
        ///     <para>
        ///         Order
        ///     </para>
        /// </param>
        /// <param name="connection" type="Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection">
        ///     <para>
        ///         connection
        ///     </para>
        /// </param>
        /// <returns>
        ///     <c>true</c> when the loaded shopping cart items are not <c>null</c>
        /// </returns>
        public static async Task<bool> LoadShoppingCartItems(this Order order, SQLiteAsyncConnection connection)
        {
            if (order == null)
            {
                return false;
            }
            if (order.Customer == null && order.CustomerId != null)
            {
                // Loads the customer only when it is missing and an id is known, so a customer set
                // earlier is kept.
                order.Customer = await connection.GetItem<Customer>(item =>
                    item.Id == order.CustomerId);
            }
            // Cart items are always reloaded, replacing any in memory.
            order.ShoppingCartItem =
                await connection.GetTable<ShoppingCartItem>(item => item.OrderId == order.Id);
            return order.ShoppingCartItem != null;
        }
    }
}

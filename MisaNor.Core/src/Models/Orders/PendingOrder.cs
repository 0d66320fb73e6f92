/*
 * Keeps orders in the separate pending_orders table and adds a flag for creating a contact report.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("pending_orders")]
    public class PendingOrder: Order
    {
        public bool CreateContactReport { get; set; }
    }
}

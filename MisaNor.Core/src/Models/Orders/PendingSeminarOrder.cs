/*
 * A seminar order stored in pending_seminar_orders, with an added flag for creating a contact
 * report.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("pending_seminar_orders")]
    public class PendingSeminarOrder : OrderSeminar
    {
        public bool CreateContactReport { get; set; }
    }
}

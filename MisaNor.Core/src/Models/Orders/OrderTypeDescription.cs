/*
 * Maps an order type code, used as the primary key, to its description text.
 */
using SQLite;

namespace MisaNor.Core.Models.Orders
{
    [Table("order_type_description")]
    public class OrderTypeDescription
    {
        [PrimaryKey]
        public string Code { get; set; }

        public string Description { get; set; }

        public OrderTypeDescription()
        {
        }
    }
}

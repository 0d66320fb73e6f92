/*
 * Stores the fields of CustomerReason in their own customer_change_reasons table.
 */
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_change_reasons")]
    public class CustomerChangeReason : CustomerReason
    {
    }
}

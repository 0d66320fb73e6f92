/*
 * Stores the fields of CustomerReason in their own customer_delete_reasons table.
 */
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_delete_reasons")]
    public class CustomerDeleteReason : CustomerReason
    {
    }
}

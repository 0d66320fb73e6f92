/*
 * Lookup row of attribute names; SQLite assigns Id on insert, and attributes refer to it by
 * AttributeNameId.
 */
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_attribute_name")]
    public class CustomerAttributeName
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        public string Name { get; set; }
    }
}

/*
 * Text section keyed by a string id, with its value; allocations refer to it by that id.
 */
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_text_section")]
    public class CustomerTextSection
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Value { get; set; }
    }
}

/*
 * One stored text line: its position in OrderNumber, the text itself and a format sign, keyed by
 * an auto-increment id.
 */
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_text_line")]
    public class CustomerTextLine
    {
        [PrimaryKey,AutoIncrement]
        public int? Id { get; set; }

        public int OrderNumber { get; set; }

        public string Line { get; set; }

        public string FormatSign { get; set; }
    }
}

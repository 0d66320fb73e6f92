using SQLite;

namespace MisaNor.Core.Models.Orders
{
    /// <summary>
    /// OrderNumber together with FormatSign keeps the text line order and formatting.
    /// </summary>
    [Table("order_text_line")]
    public class OrderTextLine
    {
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }


        public int OrderNumber { get; set; }

        public string Line { get; set; }

        public string FormatSign { get; set; }
    }
}

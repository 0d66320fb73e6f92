/*
 * Tracks the PDF file of a bill, keyed by its file name. It holds the source URL and flags for the
 * download state and for a bill that has no PDF.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("bill_media")]
    public class BillMedia
    {
        [PrimaryKey]
        public string PdfFileName { get; set; }


        public string Url { get; set; }

        [ForeignKey(typeof(Bill))]
        public string BillId { get; set; }

        [ManyToOne]
        public Bill Bill { get; set; }

        public bool Downloaded { get; set; }

        public bool NoPdf { get; set; }
    }
}

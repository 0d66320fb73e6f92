/*
 * Marks a page break in the PDF layout tree; it carries no data beyond its type.
 */
namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeNewPage : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.NewPage; } }

        public PdfTreeNewPage()
        {
        }
    }
}

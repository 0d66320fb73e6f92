/*
 * Wraps one table cell: it carries the column width and, when given content, becomes that
 * content's parent, so the column caps the content's size.
 */
namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeColumn : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.Column; } }

        public IPdfTreeMember Content { get; set; }

        public PdfTreeColumn(double width = 0)
        {
            Width = width;
        }

        public PdfTreeColumn(IPdfTreeMember content)
        {
            Content = content;
            Content.Parent = this;
        }
    }
}

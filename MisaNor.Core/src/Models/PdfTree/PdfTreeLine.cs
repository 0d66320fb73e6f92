/*
 * Describes a line in the PDF layout tree, black unless another colour is passed in.
 */
using System.Drawing;

namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeLine : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.Line; } }

        public Color LineColor { get; set; }

        public PdfTreeLine()
        {
            LineColor = Color.Black;
        }

        public PdfTreeLine(Color lineColor)
        {
            LineColor = lineColor;
        }
    }
}

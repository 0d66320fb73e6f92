/*
 * Describes an empty box of zero size with a background colour, transparent by default. PdfTreeRow
 * and PdfTreeTable also hand out new instances of it for cells or rows that were never filled.
 */
using System.Drawing;

namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreePlain : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.Plain; } }

        public PdfTreePlain()
        {
            BackgroundColor = Color.Transparent;
            Width = 0;
            Height = 0;
        }

        public PdfTreePlain(Color backgroundColor)
        {
            Width = 0;
            Height = 0;
            BackgroundColor = backgroundColor;
        }

        public Color BackgroundColor { get; set; }
    }
}

/*
 * Describes a run of text in the PDF layout tree with its font size, colour and alignment; the
 * defaults are size 15, black and left-aligned.
 */
using System.Drawing;

namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeText : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.Text; } }

        public double FontSize { get; set; }
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public PdfTreeHorizontalAlignment TextAlignment { get; set; }

        public PdfTreeText(string text)
        {
            Text = text;
            FontSize = 15;
            TextColor = Color.Black;
            TextAlignment = PdfTreeHorizontalAlignment.Left;
        }
    }
}

/*
 * Describes one node of the PDF layout tree. It has a settable size, margin and vertical and
 * horizontal alignment, a read-only entry type and a settable reference to its parent node.
 */
using System;

namespace MisaNor.Core.Models.PdfTree
{
    public interface IPdfTreeMember
    {
        double Width { get; set; }

        double Height { get; set; }

        PdfMargin Margin { get; set; }

        PdfTreeVerticalAlignment VerticalAlignment { get; set; }

        PdfTreeHorizontalAlignment HorizontalAlignment { get; set; }

        PdfEntryType Type { get; }

        IPdfTreeMember Parent { get; set; }
    }
}

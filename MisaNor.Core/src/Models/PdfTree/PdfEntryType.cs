/*
 * Names the kinds of node a PDF tree can hold, from Root to NewPage.
 */
namespace MisaNor.Core.Models.PdfTree
{
    public enum PdfEntryType
    {
        Root,
        Plain,
        Text,
        Line,
        Table,
        Row,
        Column,
        Image,
        NewPage
    }
}

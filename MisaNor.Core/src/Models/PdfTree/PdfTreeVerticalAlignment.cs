namespace MisaNor.Core.Models.PdfTree
{
    /// <summary>
    /// The vertical position of a text, default is top
    /// </summary>
    public enum PdfTreeVerticalAlignment
    {
        /// <summary>
        /// Top is first, which makes it the default.
        /// </summary>
        Top,
        Bottom,
        Center
    }
}

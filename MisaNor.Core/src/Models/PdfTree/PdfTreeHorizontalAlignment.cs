namespace MisaNor.Core.Models.PdfTree
{
    /// <summary>
    /// The horizontal position of a text, default is left
    /// </summary>
    public enum PdfTreeHorizontalAlignment
    {
        /// <summary>
        /// Left is first, which makes it the default.
        /// </summary>
        Left,
        Right,
        Center
    }
}

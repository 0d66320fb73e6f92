namespace pdftron.PDF.Tools.Controls.ViewModels
{
    public enum SelectedTool
    {
        /// <summary>
        /// Pan Tool
        /// </summary>
        Pan,
        /// <summary>
        /// Line Tool
        /// </summary>
        Line,
        /// <summary>
        /// Arrow Tool
        /// </summary>
        Arrow,
        /// <summary>
        /// Square Tool
        /// </summary>
        Square,
        /// <summary>
        /// Oval Tool
        /// </summary>
        Oval,
        /// <summary>
        /// Ink Tool
        /// </summary>
        Ink,
        /// <summary>
        /// Eraser Tool
        /// </summary>
        Eraser,
        /// <summary>
        /// TextBox Tool
        /// </summary>
        TextBox,
        /// <summary>
        /// Sticky Tool
        /// </summary>
        Sticky,
        /// <summary>
        /// Signature Tool
        /// </summary>
        Signature,
        /// <summary>
        /// Highlight Tool
        /// </summary>
        Highlight,
        /// <summary>
        /// Underline Tool
        /// </summary>
        Underline,
        /// <summary>
        /// Strikeout Tool
        /// </summary>
        Strikeout,
        /// <summary>
        /// Squiggly Tool
        /// </summary>
        Squiggly,
        /// <summary>
        /// None is last and has no explicit value, so adding members before it changes its number.
        /// </summary>
        None,
    }
}

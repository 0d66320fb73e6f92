using Windows.Storage;
using Windows.UI;

namespace pdftron.PDF.Tools
{
    /// <summary>
    /// Specifies the list of tools that are available in the annotation manipulating toolbar
    /// </summary>
    public enum ToolType
    {
        /// <summary>
        /// <para>Represents the null tool. Used to signify that the current tool is none.</para>
        /// </summary>
        e_none = 0,

        /// <summary>
        /// <para>Represents the built-in non-annotation manipulating tool class for pan tool.</para>
        /// </summary>
        e_pan = 1,

        /// <summary>
        /// <para>Represents the built-in annotation manipulating tool class for annotation edit tool.</para>
        /// </summary>
        e_annot_edit = 2,
        /// <summary>
        /// <para>Represents the built-in annotation manipulating tool class for line creation tool.</para>
        /// </summary>
        e_line_create = 3,
        /// <summary>
        /// <para>Represents the built-in annotation manipulating tool class for arrow creation tool.</para>
        /// </summary>
        e_arrow_create = 4,
        /// <summary>
        /// <para>Represents the built-in annotation manipulating tool class for rect (square) creation tool.</para>
        /// </summary>
        e_rect_create = 5,
        /// <summary>
        /// <para>Represents the built-in annotation manipulating tool class for oval creation tool.</para>
        /// </summary>
        e_oval_create = 6,
        /// <summary>
        /// <para>Represents the build-in ink annotation creation tool.</para>
        /// </summary>
        e_ink_create = 7,
        /// <summary>
        /// Members 8 to 11 carry no summary; their numbers are fixed like all others.
        /// </summary>
        e_text_annot_create = 8,
        e_link_action = 9,
        e_text_select = 10,
        /// <summary>
        /// Value 19 is not used, so the numbering jumps from 18 to 20.
        /// </summary>
        e_form_fill = 11,
        /// <summary>
        /// <para>Represents the built-in annotation manipulating tool class for text annotation tool.</para>
        /// </summary>
        e_sticky_note_create = 12,
        /// <summary>
        /// <para>Represents the built-in annotation manipulating tool class for text highlight annotation tool.</para>
        /// </summary>
        e_text_highlight = 13,
        /// <summary>
        /// <para>Represents the build-in text underline annotation creation Tool.</para>
        /// </summary>
        e_text_underline = 14,
        /// <summary>
        /// <para>Represents the build-in text strikeout annotation creation Tool.</para>
        /// </summary>
        e_text_strikeout = 15,
        /// <summary>
        /// <para>Represents the build-in text squiggly annotation creation Tool.</para>
        /// </summary>
        e_text_squiggly = 16,
        /// <summary>
        /// <para>Represents the build-in line edit Tool.</para>
        /// </summary>
        e_line_edit = 17,
        /// <summary>
        /// <para>Represents the build-in rich media annotation creation tool.</para>
        /// </summary>
        e_rich_media = 18,
        /// <summary>
        /// <para>Represents the built-in signature tool</para>
        /// </summary>
        e_signature = 20,
        /// <summary>
        /// <para>Represents the built-in ink eraser tool</para>
        /// </summary>
        e_ink_eraser = 21,
        /// <summary>
        /// This is a separate edit kind for text markup annotations, apart from e_annot_edit.
        /// </summary>
        e_annot_edit_text_markup = 22,
        /// <summary>
        /// <para>Represents the build-in polygon annotation placeholder creation tool.</para>
        /// </summary>
        e_polygon_placeholder = 23,
        /// <summary>
        /// <para>Represents the build-in polyline annotation placeholder creation tool.</para>
        /// </summary>
        e_polyline_placeholder = 24,
    };

    /// <summary>
    /// The completion report carries canceled, empty and the chosen color.
    /// </summary>
    public delegate void OnCompletedDelegate(bool canceled, bool empty, Color color);
    public delegate void NewToolCreatedDelegate(ToolType toolType);
    public delegate void CommandMenuClickedHandler(string title);

    /// <summary>
    /// Handler that receives the new file when the file changes.
    /// </summary>
    public delegate void OnFileChanged(StorageFile file);
}

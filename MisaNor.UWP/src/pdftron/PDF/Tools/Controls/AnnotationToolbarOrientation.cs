/*
 * Lists horizontal or vertical layouts for the annotation toolbar.
 */
namespace pdftron.PDF.Tools.Controls
{
    public enum AnnotationToolbarOrientation
    {
        Horizontal = 0,
        Vertical = 1,
    }
}

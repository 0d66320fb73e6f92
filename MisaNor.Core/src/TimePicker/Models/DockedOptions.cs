/*
 * Placement values for ITimePicker.DockedOptions: unknown, fullscreen, an edge, centre, or at an
 * item.
 */
namespace MisaNor.Core.TimePicker.Models
{
    public enum DockedOptions
    {
        Unknown,
        Fullscreen,
        DockedTop,
        DockedBottom,
        DockedLeft,
        DockedRight,
        DockedCenter,
        DockedAtItem
    }
}

/*
 * Ways the calendar can be shown; Unknown is value 0, so an unset field holds it.
 */
namespace MisaNor.Core.Calendar.Models
{
    public enum DockedOptions
    {
        Unknown, Fullscreen, DockedTop, DockedBottom, DockedCenter, DockedLeft, DockedRight
    }
}

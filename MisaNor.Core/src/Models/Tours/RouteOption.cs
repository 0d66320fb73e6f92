/*
 * Route preference for a tour: Unknown, AvoidHighway or Highway.
 */
namespace MisaNor.Core.Models.Tours
{
    public enum RouteOption
    {
        Unknown,
        AvoidHighway,
        Highway
    }
}

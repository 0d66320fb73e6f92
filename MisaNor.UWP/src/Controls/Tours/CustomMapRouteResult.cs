/*
 * Pairs a platform map route with the app's own Route object, so both can be handed around
 * together.
 */
using MisaNor.Core.Models.Tours;
using Windows.Services.Maps;

namespace MisaNor.UWP.Controls.Tours
{
    class CustomMapRouteResult
    {
        public MapRoute MapRoute { get; set; }
        public Route Route { get; set; }

        public CustomMapRouteResult(MapRoute mapRoute, Route route)
        {
            MapRoute = mapRoute;
            Route = route;
        }
    }
}

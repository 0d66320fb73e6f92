/*
 * Stores one route connection between two locations, keyed by a string id.
 */
using MisaNor.Core.Models.Tours;
using SQLite;

namespace MisaNor.Core.Models.Common
{
    [Table("locationconnection")]
    public class LocationConnection
    {
        private string _id;
        [PrimaryKey]
        public string Id
        {
            // Without an explicit id, the key is built from all fields: ids 3 and 7 with
            // coordinates 48.1 and 11.5 give "<RouteOption>_3_7_48.1_11.5". Null ids leave empty
            // parts, and the doubles are formatted in the current culture.
            get => _id ?? $"{RouteOption}_{FirstLocationId}_{SecondLocationId}_{Latitude}_{Longitude}";
            set => _id = value;
        }

        public RouteOption RouteOption { get; set; }
        public int? FirstLocationId { get; set; }
        public int? SecondLocationId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

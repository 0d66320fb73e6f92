using System.Collections.Generic;
using MisaNor.Core.Models.Common;
using SQLiteNetExtensions.Attributes;

using SQLite;

namespace MisaNor.Core.Models.Tours
{
	[Table("route")]
	public class Route
	{
		private string _id;

		[PrimaryKey]
		public string Id
		{
			// Without an explicit id, a composite key is built from tour or report, option and
			// both locations, e.g. "5_Highway_3_9" for tour 5 and "R5_Highway_3_9" for travel
			// report 5, so the two never share a key; a null part becomes an empty segment.
			get { return _id ?? string.Concat(TourId, TravelReportId == null ? null : "R" + TravelReportId, "_", RouteOption, "_", StartLocationId, "_", EndLocationId); }
			set { _id = value; }
		}

		public int? TourId { get; set; }

		public int? TravelReportId { get; set; }

		public RouteOption RouteOption { get; set; }

		/// <summary>
		/// Ignore keeps the connections out of the database, so they do not survive a reload.
		/// </summary>
		[Ignore]
		public List<LocationConnection> Connections { get; set; }

		[ForeignKey(typeof(Location), Name = "startlocation")]
		public int? StartLocationId { get; set; }

		[ManyToOne(nameof(StartLocationId))]
		public Location StartLocation { get; set; }

		[ForeignKey(typeof(Location), Name = "endlocation")]
		public int? EndLocationId { get; set; }

		[ManyToOne(nameof(EndLocationId))]
		public Location EndLocation { get; set; }
	}
}

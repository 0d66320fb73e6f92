/*
 * SQLite row linking a calendar day to a tour and a district.
 */
using System;
using SQLiteNetExtensions.Attributes;

using SQLite;

namespace MisaNor.Core.Models.Tours
{
	[Table("currenttour")]
	public class CurrentTour
	{
		private DateTime _date;

		[PrimaryKey]
		public DateTime Date
		{
			get { return _date.Date; }
			set
			{
				// UTC input becomes local time before the time of day is dropped, so the key is
				// the local calendar day.
				_date = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
				_date = _date.Date;
			}
		}

		[ForeignKey(typeof(Tour))]
		public int? TourId { get; set; }

		public string DistrictId { get; set; }
	}
}

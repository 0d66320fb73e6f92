/*
 * SQLite row recording one synchronization run: its start and end times, its state and any error
 * code and message, keyed by an auto-incremented nullable Id.
 */
using System;
using Prinonor.Common.ObjectModel;
using SQLite;

namespace MisaNor.Core.Models.Rest
{
	[Table("synchronization")]
	public class Synchronization : IIdentifiable<int?>
	{
		[PrimaryKey, AutoIncrement]
		public int? Id { get; set; }

		private DateTime _startDate;

		public DateTime StartDate
		{
			get { return _startDate; }
			// UTC values are converted to local time on assignment; Local and Unspecified values
			// are stored unchanged, so a UTC value never reaches the table.
			set { _startDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value; }
		}

		private DateTime _endDate;

		public DateTime EndDate
		{
			get { return _endDate; }
			set { _endDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value; }
		}

		public string ErrorMessage { get; set; }

		public SynchronizationError ErrorCode { get; set; }

		public SynchronizationState State { get; set; }
	}
}

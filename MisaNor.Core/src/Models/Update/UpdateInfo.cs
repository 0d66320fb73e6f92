/*
 * SQLite record of an app update keyed by Version, with architecture, download URL, creation time,
 * an optional end date and flags for whether it was shown and whether it is mandatory.
 */
using System;
using SQLite;

namespace MisaNor.Core.Models.Update
{
	[Table("update_info")]
	public class UpdateInfo
	{
		[PrimaryKey]
		public string Version { get; set; }
		public string Architecture { get; set; }
		public string Url { get; set; }
		public DateTime CreatedAt { get; set; }
		public DateTime? EndDate { get; set; }
		public bool HasShown { get; set; }
		public bool MandatoryUpdate { get; set; }

		public UpdateInfo() { }

		public UpdateInfo(string architecture, string url, string version, DateTime createdAt, DateTime? endDate = null)
		{
			Architecture = architecture;
			Url = url;
			Version = version;
			EndDate = endDate;
			CreatedAt = createdAt;
			// The constructor leaves MandatoryUpdate at false; it has to be set separately.
			HasShown = false;
		}
	}
}

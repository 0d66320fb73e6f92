/*
 * SQLite entity for a tour: an identifier, a description and a district, with its customer
 * allocations as a one-to-many relation and the sync fields from ISynchronizable.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using SQLiteNetExtensions.Attributes;

using SQLite;
using Prinonor.Common.ObjectModel;

namespace MisaNor.Core.Models.Tours
{
	[Table("tours")]
	[Name("Tour")]
	public class Tour : ISynchronizable, IIdentifiable<int?>
	{
		public Tour()
		{
		}

		public Tour(string identifier, string description)
		{
			TourIdentifier = identifier;
			Description = description;
		}

		/// <summary>
		/// Id, Description, TourIdentifier and DistrictId are the members tagged for
		/// CustomerTourAllocationView.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		[ForDatabaseView(typeof(CustomerTourAllocationView))]
		public int? Id { get; set; }

		/// <summary>
		/// ExternalId is a separate number from the auto-incremented local Id.
		/// </summary>
		public int ExternalId { get; set; }

		[ForDatabaseView(typeof(CustomerTourAllocationView))]
		public string Description { get; set; }

		[ForDatabaseView(typeof(CustomerTourAllocationView))]
		public string TourIdentifier { get; set; }

		[ForeignKey(typeof(District))]
		[ForDatabaseView(typeof(CustomerTourAllocationView))]
		public string DistrictId { get; set; }

		/// <summary>
		/// IgnoreDataMember keeps District out of data-contract serialization; the relation is
		/// loaded through the DistrictId foreign key.
		/// </summary>
		[IgnoreDataMember]
		[ManyToOne]
		public District District { get; set; }

		[OneToMany]
		public List<TourAllocation> Allocations { get; set; }

		public string DocNum { get; set; }

		public string Cursor { get; set; }

		public SynchronizationStatus SyncStatus { get; set; }

		public string SyncError { get; set; }
	}
}

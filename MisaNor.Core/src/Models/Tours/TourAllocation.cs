/*
 * SQLite entity assigning a customer to a tour for a user, with its position in Order and the sync
 * fields from ISynchronizable.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using SQLiteNetExtensions.Attributes;

using SQLite;

namespace MisaNor.Core.Models.Tours
{
	[Table("tour_allocations")]
	[Name("Tourzuordnung")]
	public class TourAllocation : ISynchronizable
	{
		[PrimaryKey, AutoIncrement]
		[ForDatabaseView(typeof(CustomerTourAllocationView))]
		public int? Id { get; set; }

		[ForeignKey(typeof(Customer))]
		[ForDatabaseView(typeof(CustomerTourAllocationView))]
		public string CustomerId { get; set; }

		[OneToOne]
		public Customer Customer { get; set; }

		[ForeignKey(typeof(Tour))]
		[ForDatabaseView(typeof(CustomerTourAllocationView))]
		public int? TourId { get; set; }

		[ManyToOne]
		public Tour Tour { get; set; }

		[ForeignKey(typeof(User))]
		public string UserId { get; set; }

		[ManyToOne]
		public User User { get; set; }

		public int Order { get; set; }

		public string DocNum { get; set; }

		public string Cursor { get; set; }

		public SynchronizationStatus SyncStatus { get; set; }

		public string SyncError { get; set; }

		/// <summary>
		/// Two allocations are equal when their runtime types match exactly and their nullable Ids
		/// are equal; two unsaved allocations with a null Id therefore compare equal to each other.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// Comparing exact types excludes subclasses, which keeps equality symmetric between a
			// base and a derived instance.
			if (obj.GetType() != GetType())
				return false;

			var tourAllocation = obj as TourAllocation;
			return tourAllocation != null && Equals(tourAllocation.Id, Id);
		}

		/// <summary>
		/// The hash uses Id, matching Equals.
		/// Keep allocations out of hash sets and dictionary keys while their Id is being
		/// modified.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				// A null Id hashes to 0 through Nullable.GetHashCode, which agrees with null Ids
				// counting as equal.
				return Id.GetHashCode();
			}
		}
	}
}

/*
 * Pushes local tour changes to the server and writes the server's tour list back into the local
 * SQLite tables. SendItems reads the tours and tour assignments whose SyncStatus is not Ok, sends
 * deletions first and then one POST or PUT per tour, and finally settles the assignments' local
 * state. GetTourWrapper and CreateCustomerNumbers turn a Tour into the request body. Migrate works
 * the other way: it walks the deserialized TourRestWrapperRoot, deletes or replaces the matching
 * local tour, and rebuilds its assignments from the customer numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.RestWrapper.Seminars;
using MisaNor.Core.Services.Synchronization;
using Newtonsoft.Json;
using StopWatch = Prinonor.Common.Debugging.Stopwatch;

namespace MisaNor.Core.RestWrapper.Tours
{
	[Endpoint ("tours")]
	public class TourAllocationRestListWrapper : BaseRestWrapper<Tour>
	{
		#region member
		#region property
		/// <summary>
		/// Filled from the "tours" array of a server response; Migrate reads it and does not check
		/// it for null.
		/// </summary>
		[JsonProperty (PropertyName = "tours")]
		public TourWrapper[] TourRestWrapperRoot { get; set; }
		#endregion
		#region method

		public override async Task<bool> SendItems (SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
		{
			// Assignment changes include those marked for deletion, since their removal also
			// reaches the server by resending the tour.
			List<TourAllocation> changedTourAllocations = await connection.GetTable<TourAllocation> (item => item.SyncStatus != SynchronizationStatus.Ok).ConfigureAwait (false);
			List<Tour> changedTours = await connection.GetTable<Tour> (item => item.SyncStatus == SynchronizationStatus.Inserted || item.SyncStatus == SynchronizationStatus.Updated).ConfigureAwait (false);
			List<Tour> toursToDelete = await connection.GetTable<Tour> (item => item.SyncStatus == SynchronizationStatus.DeleteAfterOk || item.SyncStatus == SynchronizationStatus.DeleteAfterUpdate).ConfigureAwait (false);

			// A copy, so that tours added for changed assignments do not change changedTours.
			List<Tour> toursToSend = changedTours.ToList ();
			foreach (TourAllocation allocation in changedTourAllocations)
			{
				TourAllocation allocation1 = allocation;
				int index = toursToSend.FindIndex (tour => tour.Id == allocation1.TourId);
				// A changed assignment whose tour is not itself changed still makes the whole tour
				// be sent, because the server receives a tour's assignments only as part of the
				// tour. A tour marked for deletion is only deleted.
				if (index < 0 && !toursToDelete.Any (tour => tour.Id == allocation1.TourId))
				{
					List<Tour> tours = await connection.GetTable<Tour> (tour => tour.Id == allocation1.TourId).ConfigureAwait (false);
					Tour tourToAdd = tours.FirstOrDefault ();
					// An assignment whose tour no longer exists locally has no tour to be sent with.
					if (tourToAdd == null)
					{
						continue;
					}

					// This loads every assignment of the tour, including those marked for
					// deletion; CreateCustomerNumbers leaves those out of the body.
					tourToAdd.Allocations = await connection.GetTable<TourAllocation> (alloc => alloc.TourId == tourToAdd.Id).ConfigureAwait (false) ?? new List<TourAllocation> ();
					toursToSend.Add (tourToAdd);
				}
			}

			bool success = true;
			List<int?> failedTourIds = new List<int?> ();
			int subStep = 0;
			// The progress total counts only tours sent by POST or PUT, not deletions.
			int maxSubSteps = 0;
			if (toursToSend != null)
			{
				maxSubSteps += toursToSend.Count;
			}

			if (toursToDelete != null)
			{
				foreach (Tour tourToDelete in toursToDelete.ToList ())
				{
					// Deletions are sent before the inserts and updates. A tour whose deletion the
					// server refused stays marked and is sent again on the next run; only the
					// others are removed locally further down.
					string endpoint = "tours/" + (tourToDelete.ExternalId);
					try
					{
						// No body is sent; the tour is addressed by its server id, e.g. ExternalId
						// 57 gives "tours/57".
						await synchronizationService.SendSyncItem<Tour> (null, endpoint, HttpMethod.Delete, true, true) ;
					}
					catch (Exception)
					{
						success = false;
						toursToDelete.Remove (tourToDelete);
					}
				}
			}

			if (toursToSend != null)
			{
				foreach (Tour tour in toursToSend)
				{
					string endpoint = "/tours";
					TourRestWrapper tourWrapper = await GetTourWrapper (tour, connection);

					// Serialized here only so that a failed request can be logged with its body.
					string json = JsonConvert.SerializeObject (tourWrapper);

					try
					{
						// A positive ExternalId means the server already has the tour, so it is
						// updated in place: 57 gives PUT "/tours/57", while 0 gives POST "/tours".
						bool alreadySend = tour.ExternalId > 0;
						HttpMethod method;
						if (alreadySend)
						{
							endpoint = "/tours/" + tour.ExternalId;
							method = HttpMethod.Put;
						}
						else
						{
							method = HttpMethod.Post;
						}

                        await synchronizationService.SendSyncItem<TourRestWrapper>(tourWrapper, endpoint, method, true, true) ;
						tour.SyncStatus = SynchronizationStatus.Ok;
					}
					catch (Exception e)
					{
						success = false;
						// Recorded so that this tour's assignments keep their status below.
						failedTourIds.Add (tour.Id);
						tour.SyncError = e.Message;
						Logger.Log (e.Message, Severity.Error);
						Logger.Log (e.StackTrace, Severity.Error);
						Logger.Log (json, Severity.Error);
					}

					// Runs on success and on failure, so a failed tour keeps its status for the
					// next run but stores its SyncError.
					await connection.UpdateItem (tour, false).ConfigureAwait (false);
					// Reported once per tour whatever the outcome, e.g. three tours give 1/3, 2/3
					// and 3/3.
					synchronizationService.SendProgressNotification<SeminarListRestWrapper> (new SynchronizationEventArgs ("Seminarbestellungen", ++subStep, maxSubSteps, isSubStep: true));
				}
			}

			List<TourAllocation> updateAllocations = new List<TourAllocation> ();
			List<TourAllocation> deleteAllocations = new List<TourAllocation> ();
			// Assignments are set to Ok or deleted, except those of a tour whose sending failed
			// above: they keep their status and are sent again with their tour on the next run.
			foreach (TourAllocation allocation in changedTourAllocations)
			{
				if (failedTourIds.Contains (allocation.TourId))
				{
					continue;
				}

				// These assignments were left out of the tour body just sent, so the server no
				// longer has them and the local rows can go.
				if (allocation.SyncStatus == SynchronizationStatus.DeleteAfterOk || allocation.SyncStatus == SynchronizationStatus.DeleteAfterUpdate)
				{
					deleteAllocations.Add (allocation);
				}
				else
				{
					allocation.SyncStatus = SynchronizationStatus.Ok;
					updateAllocations.Add (allocation);
				}
			}

			// toursToDelete now holds only the tours whose delete request did not throw.
			await connection.DeleteItems (toursToDelete).ConfigureAwait (false);
			await connection.DeleteItems (deleteAllocations).ConfigureAwait (false);
			await connection.UpdateItems (updateAllocations, false).ConfigureAwait (false);

			return success;
		}

		public override async Task<bool> Migrate (SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
		{
			Logger.Log ($"Migrate von Type: {Type} wird ausgeführt");
			bool success = true;

			StopWatch totalWatch = StopWatch.StartNew ();
			List<TourAllocation> allocations = new List<TourAllocation> ();
			foreach (TourWrapper tourRestWrapper in TourRestWrapperRoot)
			{
				Tour newTour = new Tour
				{
					Description = tourRestWrapper.Description,
					DistrictId = tourRestWrapper.DistrictId,
					DocNum = tourRestWrapper.Version,
					Cursor = tourRestWrapper.Cursor,
					TourIdentifier = tourRestWrapper.TourIdentifier,
					ExternalId = tourRestWrapper.ExternalId,
					SyncStatus = SynchronizationStatus.Ok
				};

				// The ExternalId match applies only to local tours that have a server id; an
				// unsent local tour with ExternalId 0 is matched by district and tour identifier
				// instead, e.g. district "12" with identifier "T1".
				Tour localTour = await connection.GetItem<Tour> (tour => (tour.ExternalId != 0 && tour.ExternalId == tourRestWrapper.ExternalId) || (tour.DistrictId == newTour.DistrictId && tour.TourIdentifier == newTour.TourIdentifier)).ConfigureAwait (false);
				if (tourRestWrapper.DeletedAt.IsValid ())
				{
					if (localTour != null)
					{
						var localTourAllocations = await connection.GetTable<TourAllocation> (allocation => allocation.TourId == localTour.Id).ConfigureAwait (false);
						// The tour's assignments are deleted too, as they would otherwise point at
						// a missing tour.
						await connection.DeleteItem (localTour).ConfigureAwait (false);
						await connection.DeleteItems (localTourAllocations).ConfigureAwait (false);
					}
					else
					{
						Logger.Log ("Tour " + newTour.TourIdentifier + ":" + newTour.DistrictId + " hat Löschkennzeichen ist lokal aber nicht vorhanden. Wird übersprungen!");
					}
				}
				else
				{
					if (localTour != null)
					{
						var localTourAllocations = await connection.GetTable<TourAllocation>(allocation => allocation.TourId == localTour.Id).ConfigureAwait(false);
						// The server's customer list replaces the local assignments completely,
						// and the local Id is kept so the saved tour carries the matched row's
						// key.
						await connection.DeleteItems (localTourAllocations).ConfigureAwait (false);
						newTour.Id = localTour.Id;
					}
					await connection.UpdateItem (newTour, false).ConfigureAwait (false);

					if (tourRestWrapper.CustomerNumbers != null && tourRestWrapper.CustomerNumbers.Any ())
					{
						foreach (CustomerNumbers customerNumber in tourRestWrapper.CustomerNumbers)
						{
							// Position becomes Order, which CreateCustomerNumbers sorts by when
							// the tour is sent again.
							TourAllocation tourAllocation = new TourAllocation
							{
								CustomerId = customerNumber.CustomerNumber,
								Order = customerNumber.Position,
								TourId = newTour.Id,
								UserId = newTour.DistrictId,
								SyncStatus = SynchronizationStatus.Ok
							};
							allocations.Add (tourAllocation);
						}
					}

					await connection.UpdateItems (allocations, false,false).ConfigureAwait (false);
				}
			}

			// Logs the time for the whole list, not per tour.
			totalWatch.Log ();
			return success;
		}

		#region privateMethod
		/// <summary>
		/// Tours added for changed assignments already carry their assignments; otherwise they are
		/// loaded here without those marked for deletion.
		/// </summary>
		private async Task<TourRestWrapper> GetTourWrapper (Tour tour, SQLiteAsyncConnection connection)
		{
			if (tour.Allocations == null)
			{
				tour.Allocations = await connection.GetTable<TourAllocation> (alloc => alloc.TourId == tour.Id && alloc.SyncStatus != SynchronizationStatus.DeleteAfterOk && alloc.SyncStatus != SynchronizationStatus.DeleteAfterUpdate).ConfigureAwait (false) ?? new List<TourAllocation> ();
			}

			TourRestWrapper newWrapper = new TourRestWrapper
			{
				TourIdentifier = tour.TourIdentifier,
				Description = tour.Description,
				CustomerNumbers = CreateCustomerNumbers (tour)
			};

			return newWrapper;
		}

		/// <summary>
		/// Returns the customer ids in Order, leaving out assignments marked for deletion. Example:
		/// Order 3, 1 and 2 for customers C, A and B give [A, B, C]. A tour without assignments
		/// gives an empty list, which is still sent. The sorted list is stored back on the tour.
		/// </summary>
		private List<string> CreateCustomerNumbers (Tour tour)
		{
			List<string> customerNumbers = new List<string> ();
			if (tour.Allocations != null && tour.Allocations.Any ())
			{
				tour.Allocations = tour.Allocations.OrderBy(item => item.Order).ToList () ;
				var allocationsToSend = tour.Allocations.Where (allocation => allocation.SyncStatus != SynchronizationStatus.DeleteAfterOk && allocation.SyncStatus != SynchronizationStatus.DeleteAfterUpdate).ToList();
				customerNumbers.AddRange (allocationsToSend.Select (allocation => allocation.CustomerId));
				return customerNumbers;
			}

			return new List<string> ();
		}

		#endregion
		#endregion
		#endregion
	}


    /// <summary>
    /// Has the same shape as the "tours" array that TourRestWrapperRoot reads.
    /// </summary>
    public class Rootobject
    {
        [JsonProperty("tours")]
        public TourWrapper[] Tours { get; set; }
    }

    /// <summary>
    /// One tour as the server sends it. Migrate maps "id" to ExternalId and "version" to DocNum.
    /// </summary>
    public class TourWrapper
    {
	    [JsonProperty ("id")]
	    public int ExternalId { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        [JsonProperty("tour_identifier")]
        public string TourIdentifier { get; set; }

        [JsonProperty("district")]
        public string DistrictId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Ignore makes a null "deleted_at" skip the setter, so DeletedAt stays default(DateTime)
        /// instead of failing on the non-nullable type.
        /// </summary>
        [JsonProperty("deleted_at",NullValueHandling = NullValueHandling.Ignore)]
        public DateTime DeletedAt { get; set; }

        [JsonProperty("customer_numbers")]
        public CustomerNumbers[] CustomerNumbers { get; set; }
    }

    /// <summary>
    /// Migrate turns each entry into a TourAllocation with CustomerId from CustomerNumber and Order
    /// from Position.
    /// </summary>
    public class CustomerNumbers
    {
        [JsonProperty("customer_number")]
        public string CustomerNumber { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }
    }
    /// <summary>
    /// The body of a tour POST or PUT; SQLite.Ignore keeps these properties from being mapped as
    /// table columns.
    /// </summary>
    public class TourRestWrapper
    {
        [SQLite.Ignore]
        [JsonProperty ("tour_identifier")]
	    public string TourIdentifier { get; set; }

		[SQLite.Ignore]
		[JsonProperty ("description")]
		public string Description { get; set; }

		[SQLite.Ignore]
		[JsonProperty ("customer_numbers")]
		public List<string> CustomerNumbers { get; set; }
    }
}

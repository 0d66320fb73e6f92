/*
 * Checks the upload of prospects. SendItems reads the rows from a throw-away SQLite file and calls
 * the synchronisation service for each changed row. A DispatchProxy implements the service
 * interface at runtime and records those calls. The expected list maps each status to its call:
 * Inserted to a Post on the collection, Updated to a Put on the item, both delete statuses to a
 * Delete on the item, and Ok to no call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.RestWrapper.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Sqlite.Database;
using Xunit;

namespace MisaNor.Tests.Core
{
    public class InterestedPersonUploadTests
    {
        [Fact]
        public async Task SendsEachChangedProspectToTheEndpointOfItsStatus()
        {
            // A new file name per run in the temp folder, so runs never share rows; the finally
            // block removes the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            SQLiteAsyncConnection connection = new SQLiteAsyncConnection(path);
            try
            {
                await connection.CreateTablesAsync<InterestedPerson, Address, Location>();
                await connection.InsertAllAsync(new[]
                {
                    new InterestedPerson { Id = "1", SyncStatus = SynchronizationStatus.Ok },
                    new InterestedPerson { Id = "2", SyncStatus = SynchronizationStatus.Inserted },
                    new InterestedPerson { Id = "3", SyncStatus = SynchronizationStatus.Updated },
                    new InterestedPerson { Id = "4", SyncStatus = SynchronizationStatus.DeleteAfterOk },
                    new InterestedPerson { Id = "5", SyncStatus = SynchronizationStatus.DeleteAfterUpdate }
                });
                ISynchronizationService service = DispatchProxy.Create<ISynchronizationService, SyncServiceRecorder>();

                await new InterestedPersonsRestListWrapper().SendItems(connection, service, 1, 1);

                // The calls are sorted ordinally so that the order in which they are sent does not
                // matter; capital D, P and U sort in that order.
                Assert.Equal(new[] { "Delete interestedpersons/4", "Delete interestedpersons/5", "Post interestedpersons", "Put interestedpersons/3" },
                    ((SyncServiceRecorder)service).Sent.OrderBy(call => call, StringComparer.Ordinal));
            }
            finally
            {
                // The connection is closed first, because File.Delete can fail on a file that is
                // still open.
                await connection.CloseAsync();
                File.Delete(path);
            }
        }

        /// <summary>
        /// Records the SendSyncItem calls as "Method endpoint" and answers them with null.
        /// </summary>
        public class SyncServiceRecorder : DispatchProxy
        {
            public List<string> Sent { get; } = new List<string>();

            /// <summary>
            /// Every call on the interface lands here; calls other than SendSyncItem return null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name != nameof(ISynchronizationService.SendSyncItem))
                {
                    return null;
                }

                // Argument 2 is the HTTP method and argument 1 the endpoint, so a Put on
                // interestedpersons/3 is recorded as "Put interestedpersons/3".
                Sent.Add($"{(HttpMethod)args[2]} {args[1]}");
                // SendSyncItem returns a Task<T>, so a completed Task<T> holding null is built by
                // reflection; returning a plain null would make the awaiting caller throw.
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(targetMethod.ReturnType.GetGenericArguments()[0])
                    .Invoke(null, new object[] { null });
            }
        }
    }
}

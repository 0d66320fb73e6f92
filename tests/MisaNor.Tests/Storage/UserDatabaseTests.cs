using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Database;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Initialization;
using MisaNor.Host;
using MvvmCross.Plugin.Messenger;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Storage
{
    /// <summary>
    /// The per-user database as login opens it: InitializationService.SetupConnection with the
    /// PrineroSchemaManager, through the host's setup.
    /// </summary>
    [Collection("Host")]
    public class UserDatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own uniquely named
        /// directory.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "misanor-storage-" + Guid.NewGuid().ToString("N"));
        private readonly HostSetup _setup;

        public UserDatabaseTests()
        {
            _setup = new HostSetup(_data);
            _setup.Initialize();
        }

        /// <summary>
        /// The connection is closed first, and only then is the directory deleted with all its
        /// files.
        /// </summary>
        public void Dispose()
        {
            _setup.IoCProvider.Resolve<IDatabaseConnectionService>().CloseConnection();
            Directory.Delete(_data, true);
        }

        private IInitializationService Initialization => _setup.IoCProvider.Resolve<IInitializationService>();

        private Task<int> StoredVersion() =>
            _setup.IoCProvider.Resolve<IDatabaseConnectionService>().MainConnection.ExecuteScalarAsync<int>("PRAGMA user_version");

        [Fact]
        public async Task NewUserDatabaseIsCreatedAtTheSchemaVersionAndMigratedOnce()
        {
            // Opening for a user creates that user's file under the data directory at schema
            // version 179.
            Assert.True(await Initialization.SetupConnection("rep1"));
            Assert.True(File.Exists(Path.Combine(_data, "rep1.db")));
            Assert.Equal(179, await StoredVersion());

            var steps = new List<PrineroSchemaManagerMessage>();
            // Each migration message is collected in steps until the subscription is disposed at
            // the end of the test.
            using var token = _setup.IoCProvider.Resolve<IMvxMessenger>().Subscribe<PrineroSchemaManagerMessage>(steps.Add);

            // A file one version behind is migrated on the next open (SchemaCreator179) ...
            await _setup.IoCProvider.Resolve<IDatabaseConnectionService>().MainConnection.ExecuteAsync("PRAGMA user_version = 178");
            Assert.True(await Initialization.SetupConnection("rep1"));
            Assert.Equal(179, await StoredVersion());
            // The next open runs exactly one migration step, reports it as successful, and brings
            // the version back to 179.
            Assert.Contains(steps, step => step.MaxSteps == 1 && step.ActStep == 1 && step.Success);

            // ... and not again on the open after that.
            steps.Clear();
            Assert.True(await Initialization.SetupConnection("rep1"));
            // When the stored version already matches, the open sends no migration messages.
            Assert.Empty(steps);
            Assert.Equal(179, await StoredVersion());
        }

        [Fact]
        public async Task ServicesReadWhatTheSeedWroteInTheOpenUsersDatabase()
        {
            Assert.True(await Initialization.SetupConnection("rep2"));

            // Reading the reasons goes through the customer service, which uses the connection
            // opened for rep2.
            var reasons = await _setup.IoCProvider.Resolve<ICustomerService>().GetAllCustomerReasons<CustomerChangeReason>();

            // The three seeded reasons, in the order of their Ids.
            Assert.Equal(new[] { "Kunde ist umgezogen", "Kunde hat geheiratet", "Adressdaten korrigiert" },
                reasons.OrderBy(reason => reason.Id).Select(reason => reason.Reason));
            Assert.True(File.Exists(Path.Combine(_data, "rep2.db")));
        }

        [Fact]
        public async Task ACommitWithNothingOpenLeavesTheNextTransactionWorking()
        {
            Assert.True(await Initialization.SetupConnection("rep3"));
            var db = _setup.IoCProvider.Resolve<IDatabaseConnectionService>().MainConnection;

            // A nested Begin is ignored, so the outer Commit finds nothing open.
            await db.BeginTransaction();
            await db.BeginTransaction();
            await db.Commit();
            // The second Commit finds nothing open and throws InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => db.Commit());

            // A new transaction still works after the refused commit, and after its Commit none is
            // left open.
            await db.BeginTransaction();
            await db.InsertAsync(new CustomerChangeReason { Id = 99, Reason = "Firmenname geändert" });
            await db.Commit();
            Assert.False(db.IsTransactionOpen());
        }

        [Fact]
        public async Task AFailedWriteOfSeveralItemsIsReportedAndLeavesTheCacheAsStored()
        {
            Assert.True(await Initialization.SetupConnection("rep4"));
            var db = _setup.IoCProvider.Resolve<IDatabaseConnectionService>().MainConnection;
            var moved = (await db.GetTable<CustomerChangeReason>()).Single(reason => reason.Reason == "Kunde ist umgezogen");

            // The database refuses writes, so the changed reason is not stored.
            await db.ExecuteScalarAsync<int>("PRAGMA query_only = ON");
            var changed = new CustomerChangeReason { Id = moved.Id, Reason = "Kunde ist verzogen" };
            // ThrowsAnyAsync accepts any exception type, so the test only requires that the failed
            // update is reported.
            await Assert.ThrowsAnyAsync<Exception>(() => db.UpdateItems(new List<CustomerChangeReason> { changed }));
            // Writes are allowed again before the table is read back.
            await db.ExecuteScalarAsync<int>("PRAGMA query_only = OFF");

            // The table still returns the reason as stored, not the changed text that failed to be
            // written.
            Assert.Contains(await db.GetTable<CustomerChangeReason>(), reason => reason.Id == moved.Id && reason.Reason == "Kunde ist umgezogen");
        }
    }
}

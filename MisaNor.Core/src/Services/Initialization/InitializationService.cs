/*
 * Opens a per-user SQLite database and seeds it with fixed German lookup rows. SetupConnection
 * closes any open connection and maps the "MAIN" label to the user's file. It then applies a
 * schema built from the models discovered in the core assembly and calls CreateDummyData, which
 * asks the schema manager to recreate the schema if seeding throws. ImportLocalData writes the
 * sales states separately. Failures are logged rather than rethrown: SetupConnection and
 * CloseConnection report them through their bool result, and the other methods swallow them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Application;
using MisaNor.Core.Database;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Configurations;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Sqlite.Utils;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.Services.Initialization
{
    public class InitializationService : DatabaseAware, IInitializationService
    {
        private const string DbPostfix = "db";
        /// <summary>
        /// Comes from casting the constructor's provider with "as", so it is null when that
        /// provider does not implement IDatabaseConnectionService.
        /// </summary>
        private readonly IDatabaseConnectionService _connectionService;
        private readonly IApplicationConfiguration _applicationConfiguration;

        /// <summary>
        /// Returns true only if every step, including seeding, ran without an exception reaching
        /// the catch below.
        /// </summary>
        public async Task<bool> SetupConnection(string username)
        {
            var success = true;
            try
            {
                // The result is ignored, so a failed close does not stop the new connection from
                // being set up.
                await CloseConnection();

                // Only a DatabaseConfiguration carries the label-to-file map. Any other
                // configuration logs a warning and returns false before a connection is opened.
                if (!(_applicationConfiguration is DatabaseConfiguration config))
                {
                    Logger.Log("config == null", Severity.Warning);
                    return false;
                }

                // Overwrites the previous mapping, so user "u1" opens "u1.db" and each user gets a
                // separate database file.
                config.LabelFilenameMap["MAIN"] = username + ".db";
                var mainConnection = _connectionService.SetupConnection();

                var models = ModelsDiscovery.Discover(Core.Assembly);
                var mainSchema = new PrineroSchemaManager(mainConnection, models,
                    _applicationConfiguration.MainDatabaseSchemaVersion, username);
                // The schema has to be applied before seeding, because the inserts below need the
                // tables to exist.
                await _connectionService.ApplySchema(mainSchema);
                await CreateDummyData();

                // Reached only if the schema and seeding steps did not throw.
                LogForAllSeverities("Username: " + username);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// No await is inside, so the task completes synchronously. A null name is passed straight
        /// to the connection service.
        /// </summary>
        public async Task<bool> CloseConnection(string name = null)
        {
            var success = true;

            try
            {
                _connectionService.CloseConnection(name);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                success = false;
            }
            return success;
        }

        public async Task ImportLocalData()
        {
            await ImportSalesStates();
        }

        /// <summary>
        /// Writes five sales states keyed by short codes, the last one keyed by
        /// GlobalConstants.SummerSaleId. On an exception it logs the error, skips the remaining
        /// writes and does not rethrow.
        /// </summary>
        public async Task ImportSalesStates()
        {
            try
            {
                await MainConnection.UpdateItem(new SalesState { Id = string.Empty, Description = "Normaler Verkauf" });
                await MainConnection.UpdateItem(new SalesState { Id = "N", Description = "Nicht verfügbar, wird nachgeliefert" });
                await MainConnection.UpdateItem(new SalesState { Id = "P", Description = "Produktion eingestellt" });
                await MainConnection.UpdateItem(new SalesState { Id = "R", Description = "Nicht verfügbar, wird nicht nachgeliefert" });
                await MainConnection.UpdateItem(new SalesState { Id = GlobalConstants.SummerSaleId, Description = "Schlussverkauf" });
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }
        }

        /// <summary>
        /// Logs the same text once for each member of Severity, in the order Enum.GetValues returns
        /// them.
        /// </summary>
        public void LogForAllSeverities(string text)
        {
            var values = Enum.GetValues(typeof(Severity));
            foreach (var o in values)
            {
                Logger.Log(text, (Severity)o);
            }
        }

        /// <summary>
        /// Seeding errors are logged only as warnings and then trigger a schema rebuild. An
        /// exception from Recreate itself is not caught here, so it reaches SetupConnection's catch
        /// and makes that method return false.
        /// </summary>
        public async Task CreateDummyData()
        {
            var success = true;

            try
            {
                await InsertDummyData();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Warning);
                Logger.Log(e.StackTrace, Severity.Warning);
                success = false;
            }

            if (!success)
            {
                await _connectionService.GetSchemaManager().Recreate().ConfigureAwait(false);
            }
        }

        #region Internal

        /// <summary>
        /// Attribute names and text sections are cleared before writing, so those tables end up
        /// holding exactly these rows. Change and delete reasons are written by fixed Id without
        /// clearing, so any other rows in those tables stay.
        /// </summary>
        private async Task InsertDummyData()
        {
            var reasons = new[]
            {
                new CustomerChangeReason { Id = 1, Reason = "Kunde ist umgezogen"},
                new CustomerChangeReason { Id = 2, Reason = "Kunde hat geheiratet"},
                new CustomerChangeReason { Id = 3, Reason = "Adressdaten korrigiert"}
            };
            await MainConnection.UpdateItems(reasons.ToList());

            var delReasons = new[]
            {
                new CustomerDeleteReason { Id = 1, Reason = "Geschäft geschlossen"},
                new CustomerDeleteReason { Id = 2, Reason = "Inhaber verstorben"},
                new CustomerDeleteReason { Id = 3, Reason = "Kunde stellt Geschäftsbeziehung auf eigenen Wunsch ein"},
                new CustomerDeleteReason { Id = 4, Reason = "Kunde hat seit mehr als 3 Jahren nicht gekauft"},
                new CustomerDeleteReason { Id = 5, Reason = "Geschäft an Nachfolger verkauft"},
                new CustomerDeleteReason { Id = 6, Reason = "Sonstiges"}
            };
            await MainConnection.UpdateItems(delReasons.ToList());

            var attributeNames = new[]
            {
                new CustomerAttributeName { Id = 1, Name = "Modeempfehlung" },
                new CustomerAttributeName { Id = 2, Name = "B2B-Registrierung" },
                new CustomerAttributeName { Id = 3, Name = "myservice" },
                new CustomerAttributeName { Id = 4, Name = "myserviceWM" },
                new CustomerAttributeName { Id = 5, Name = "myService Erinnerung" },
                new CustomerAttributeName { Id = 6, Name = "Newsletter" },
                new CustomerAttributeName { Id = 7, Name = "Kundenstatus" }
            };
            // Runs before UpdateItems, so stale attribute names with other Ids do not survive
            // seeding.
            await MainConnection.DeleteAllAsync<CustomerAttributeName>();
            await MainConnection.UpdateItems(attributeNames.ToList());

            var textSections = new[]
            {
                new CustomerTextSection { Id = "Z003", Value = "Kundenindividuelle Absprachen" },
                new CustomerTextSection { Id = "Z014", Value = "Bonusvereinbarungen" }
            };
            await MainConnection.DeleteAllAsync<CustomerTextSection>();
            await MainConnection.UpdateItems(textSections.ToList());
        }
        #endregion

        /// <summary>
        /// The same provider is handed to the base class and kept as the connection service.
        /// </summary>
        public InitializationService(IDatabaseProvider connectionProvider, IApplicationConfiguration applicationConfiguration) : base(connectionProvider)
        {
            _connectionService = connectionProvider as IDatabaseConnectionService;
            _applicationConfiguration = applicationConfiguration;
        }
    }
}

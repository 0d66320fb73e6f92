/*
 * Runs schema migrations for the SQLite database. It builds one creator object for each version
 * above the stored one, up to the target, and decides which tables each creator may change. It
 * then runs the creators oldest first inside a single transaction. The manager publishes progress
 * as PrineroSchemaManagerMessage through the MvvmCross messenger. The creators also publish
 * progress, as sub-steps, through the manager they receive in their SchemaManager property. If the
 * batch fails, or no creator could be built, the target version is set back to the version the
 * database started at.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MisaNor.Core.Database.Schemes;
using MisaNor.Core.Extensions;
using Prinonor.Common.Debugging;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Schema;

namespace MisaNor.Core.Database
{
    /// <summary>
    /// Progress notice for a migration: step 0 is sent before any creator runs, and step n is sent
    /// just before the n-th creator starts.
    /// </summary>
    public class PrineroSchemaManagerMessage : MvxMessage
    {
        public uint ActStep { get; private set; }

        public uint MaxSteps { get; private set; }

        public bool Success { get; set; }

        /// <summary>
        /// Percentage of steps reached, or 0 when MaxSteps is 0 so no division by zero occurs; for
        /// example, step 1 of 4 gives 25.
        /// </summary>
        public double Progress => MaxSteps == 0 ? 0 : 100d * ActStep / MaxSteps;

        public bool IsSubStep { get; set; }

        public PrineroSchemaManagerMessage(object sender, uint actStep, uint maxSteps, bool isSubStep = false, bool success = true) : base(sender)
        {
            this.ActStep = actStep;
            this.MaxSteps = maxSteps;
            this.Success = success;
            this.IsSubStep = isSubStep;
        }
    }

    public class PrineroSchemaManager : SchemaManager
    {
        /// <summary>
        /// Together with BaseClassName and a version number this forms the type name looked up in
        /// Migrate, so version 131 gives MisaNor.Core.Database.Schemes.SchemaCreator131; because
        /// the name is not assembly-qualified, Type.GetType only finds types in this assembly or
        /// the core library.
        /// </summary>
        private const string SchemaNamespace = "MisaNor.Core.Database.Schemes";
        private const string BaseClassName = "SchemaCreator";
        /// <summary>
        /// Passed unchanged to every creator's CreateScheme.
        /// </summary>
        private readonly string _username;

      

        public PrineroSchemaManager(SQLiteAsyncConnectionExt connection, IEnumerable<Type> modelTypes, uint targetSchemaVersion = 0, string username = null) : base(connection, modelTypes, targetSchemaVersion)
        {
            this._username = username;
            
        }

        public PrineroSchemaManager(SQLiteAsyncConnectionExt connection, Assembly referenceAssembly, uint targetSchemaVersion = 0, string username = null) : base(connection, referenceAssembly, targetSchemaVersion)
        {
            this._username = username;
        }

        protected override async Task Migrate(int currentVersion)
        {
            ("currentVersion=" + currentVersion + ", TargetSchemaVersion=" + this.TargetSchemaVersion).ForAll();

            if (currentVersion >= TargetSchemaVersion) return;

            var creators = new List<BaseSchemaCreator>();

            // Walks from the target version down, so the list ends up newest first. A table in
            // NeedsToTouchTables becomes effective for a creator only if that creator is mandatory
            // or no newer creator already listed the table. Example: going from 130 to 132,
            // SchemaCreator132 claims its tables first, and SchemaCreator131 keeps only the tables
            // that 132 does not name.
            for (var version = TargetSchemaVersion; version > currentVersion; version--)
            {
                try
                {
                    var className = $"{BaseClassName}{version}";
                    var fullName = $"{SchemaNamespace}.{className}";
                    var createType = Type.GetType(fullName);

                    // If no such class exists, Type.GetType returns null and CreateInstance
                    // throws; the catch below logs the exception, that version is skipped, and the
                    // loop continues.
                    if (Activator.CreateInstance(createType) is BaseSchemaCreator creator)
                    {
                        foreach (var t in creator.NeedsToTouchTables)
                        {
                            var insertType = creator.IsMandatory || creators.FirstOrDefault(item => item.NeedsToTouchTables.Contains(t)) == null;

                            if (insertType)
                            {
                                creator.EffectiveTables.Add(t);
                            }
                        }
                        creators.Add(creator);
                    }
                    else
                    {
                        $"Schema {version} [className=\"{fullName}\"] konnte nicht erstellt werden.".ForAll();
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
            }

            // An empty creator list also counts as a failure here.
            var success = await Migrate(creators);

            if (!success)
            {
                // Sets the target back to the starting version after a failed or empty run.
                TargetSchemaVersion = (uint) currentVersion;
            }
        }

        /// <summary>
        /// Publishes only when an IMvxMessenger is registered in the MvvmCross container; otherwise
        /// the call does nothing. The sender defaults to this manager, and creators pass isSubStep
        /// true through their own SendEvent.
        /// </summary>
        public void SendEvent(uint step, uint maxSteps, bool success = true, bool isSubStep = false, object sender = null)
        {
            if (!Mvx.IoCProvider.TryResolve(out IMvxMessenger messenger))
            {
                return;
            }

            var message = new PrineroSchemaManagerMessage(sender ?? this, step, maxSteps, isSubStep, success);

            messenger.Publish(message);
        }

        private async Task<bool> Migrate(IReadOnlyList<BaseSchemaCreator> creators)
        {
            if (creators == null || !creators.Any())
            {
                return false;
            }

            uint step = 1;
            var maxSteps = creators.Count;

            // Step 0 is announced before the transaction starts; after that, step runs from 1 to
            // maxSteps, one per creator.
            SendEvent(0, (uint)maxSteps);

            await  Connection.BeginTransaction();

            var success = true;

            try
            {
            // Runs the list backwards, oldest version first, and stops after the first creator
            // that returns false.
            for (var i = maxSteps - 1; success && i >= 0; i--)
            {
                var elem = creators[i];
                // Set before CreateScheme so the creator's SendEvent can forward sub-step
                // progress.
                elem.SchemaManager = this;

                SendEvent(step++, (uint)maxSteps);

                success = await elem.CreateScheme(this.Connection, this._username).ConfigureAwait(false) && success;
                

                if (!success)
                {
                    ("Migrate für SchemaCreator=" + elem.GetType().FullName + " nicht erfolgreich!").ForAll();
                }
            }
            }
            catch
            {
                // A throwing creator undoes the whole batch before the exception propagates; the
                // base class helpers log and rethrow, so their failures also end up here.
                await Connection.Rollback();
                throw;
            }

            // Commits only if every creator succeeded; otherwise the whole batch is rolled back.
            if (success)
            {
                await Connection.Commit();
            }
            else
            {
                await Connection.Rollback();
            }
            return success;
        }
    }
}

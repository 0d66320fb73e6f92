/*
 * Declares environment kinds numbered in steps of 100 and a configuration contract that extends
 * the database configuration with a schema version and a dashboard aggregation switch.
 */
using Prinonor.Common;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Configurations;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Database;
using MisaNor.Core.ViewModels;
using Refit;
using MisaNor.Core.Services.Rest;

namespace MisaNor.Core.Application
{
    public enum SystemType
    {
        TestSystem = 100,
        QsSystem = 200,
        LiveSystem = 300,
        Localhost = 400
    }

    public interface IApplicationConfiguration : IDatabaseConfiguration
    {
        uint MainDatabaseSchemaVersion { get; }
        bool AggregateSimilarUserIndicationsOnDashboard { get; }
    }
}

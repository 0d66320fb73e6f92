/*
 * Startup screen that builds the local database and then hands over to login. Init shows a status
 * text and awaits InitializeDatabaseConnection, which opens the main connection, discovers model
 * types in the Core assembly and applies the schema at the configured MainDatabaseSchemaVersion,
 * then logs the target version. Only after that finishes does Init show LoginViewModel.
 */
using MisaNor.Core.Application;
using MisaNor.Core.Database;
using MisaNor.Core.Services.Initialization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Login;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Sqlite.Utils;
using Prinonor.MvvmCross.Plugins.Popup;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Initialization
{
    public class InitializationViewModel : BaseNavigationViewModel
    {
        private readonly DatabaseConnectionService _dbService;
        private readonly IUserService _userService;
        private readonly IInitializationService _initializationService;
        private readonly IApplicationConfiguration _applicationConfiguration;
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }
        /// <summary>
        /// Initial text shown before Init replaces it.
        /// </summary>
        private string _status = "Initialisiere...";

        public InitializationViewModel(IDatabaseConnectionService dbService, IUserService userService, IApplicationConfiguration applicationConfiguration, IPopupCreator popupCreator, IInitializationService initializationService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _dbService = dbService as DatabaseConnectionService;
            _userService = userService;
            _applicationConfiguration = applicationConfiguration;
            _initializationService = initializationService;

            Title = "Beispielfirma Außendienst DE";
        }

        /// <summary>
        /// Called by the framework; the database must be ready before the login screen opens, so
        /// navigation comes after the await.
        /// </summary>
        public async void Init()
        {
            base.Init();

            Status = "Datenbank aufbauen...";

            await InitializeDatabaseConnection();

            this.ShowViewModel<LoginViewModel>();
        }

        private async Task InitializeDatabaseConnection()
        {

            var mainConnection = _dbService.SetupConnection();

            // The model types found here determine which tables the schema manager creates or
            // updates.
            var models = ModelsDiscovery.Discover(Core.Assembly);
            var mainSchema = new PrineroSchemaManager(mainConnection, models, _applicationConfiguration.MainDatabaseSchemaVersion);
            // The schema manager is built from the new connection, so SetupConnection must run
            // first.
            await _dbService.ApplySchema(mainSchema);

            LogForAllSeverities($"DB-Schema: {mainSchema.TargetSchemaVersion}");
        }
    }
}

using MisaNor.Core.Application;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.CustomEventHandler;
using MisaNor.Core.Database;
using MisaNor.Core.Extensions;
using MisaNor.Core.Services.Initialization;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Types.DeviceInfo;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Login
{
    public class LoginViewModel : BaseNavigationViewModel
    {
        private readonly IDeviceInfoProvider _provider;
        private readonly IDatabaseConnectionService _dbService;
        private readonly INetworkConnection _networkConnection;
        private readonly IInitializationService _initializationService;
        private readonly ISystemService _systemService;

        #region bindables

        private string _userName;

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        private string _password;

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private bool _usernameEnabled;

        public bool UsernameEnabled
        {
            get => _usernameEnabled;
            set
            {
                _usernameEnabled = value;
                RaisePropertyChanged(() => UsernameEnabled);
            }
        }

        #endregion

        #region Constructor

        public LoginViewModel(IUserService userService, IPopupCreator popupCreator, IDeviceInfoProvider provider, IDatabaseConnectionService dbService, INetworkConnection networkConnection, IInitializationService initializationService, ISystemService systemService, IMvxMessenger messenger, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _provider = provider;
            _dbService = dbService;
            _networkConnection = networkConnection;
            _initializationService = initializationService;
            _systemService = systemService;
            _messengerToken = messenger.Subscribe<PrineroSchemaManagerMessage>(SchemaManagerProgress);

            Title = "Beispielfirma Außendienst DE";

            if (GlobalConstants.SystemType == SystemType.QsSystem)
            {
                Title += " (QS)";
            }
            else if (GlobalConstants.SystemType == SystemType.TestSystem)
            {
                Title += " (DEV)";
            }
            else if (GlobalConstants.SystemType == SystemType.Localhost)
            {
                Title += " (LOCALHOST)";
            }

#if DEBUG
            Title = "Beispielfirma Außendienst DE (debug)";
#endif
        }

        #endregion

        #region Commands

        private MvxCommand _loginCommand;
        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = new MvxCommand(DoLoginCommand));

        private async void DoLoginCommand()
        {
            try
            {
                IsLoading = true;
                if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                {

                    UserName = UserName.Substring(0, 1).ToUpper() + UserName.Substring(1);

                    var successfull = await UserService.Login(UserName, Password);

                    if (successfull)
                    {
                        IsLoading = false;
                        await _initializationService.ImportLocalData();
                        UserService.LoadingEvent -= LoadingEvent;

                        LogUser();

                        this.NavigateTo<DashboardViewModel, DashboardViewModel.Parameter>(new DashboardViewModel.Parameter() { CheckUpdate = true });
                    }
                    else
                    {
                        PopupCreator.ShowSimplePopup(new PopupOptions("Logindaten falsch", "Kombination aus Username und Passwort nicht korrekt", "OK", null, Confirm));
                    }
                }
                else
                {
                    PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Bitte geben Sie Nutzername und Passwort ein",
                        "OK", null, Confirm));
                }
            }
            catch (Exception e)
            {
                IsLoading = false;
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);

                PopupCreator.ShowSimplePopup(
                    new PopupOptions("Fehler",
                        "Beim Login ist ein Fehler aufgetreten. Bitte versuchen Sie es später erneut."));
            }

            IsLoading = false;
        }

        private void LogUser()
        {
            try
            {
                var schemaManager = _dbService.GetSchemaManager();
                var schemaVersion = schemaManager != null ? schemaManager.TargetSchemaVersion.ToString() : "nicht definiert";

                LogForAllSeverities("**********************************************************");
                LogForAllSeverities("Benutzer \"" + UserName + "\" eingeloggt");
                LogForAllSeverities($"***** App-Version: {_provider.Version}");
                LogForAllSeverities("***** Internet: " + _networkConnection.GetInternetConnection());
                LogForAllSeverities($"***** Platform: {_provider.CurrentPlatform}");
                LogForAllSeverities("***** Devicename: " + _provider.DeviceName);
                LogForAllSeverities("***** DB-Schema: " + schemaVersion);
                LogForAllSeverities("**********************************************************");
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);
            }
        }

        public void Confirm()
        {
            Debug.WriteLine("click");
        }

        #endregion

        #region Lifecycle

        public async void Init()
        {
            base.Init();
            UserService.LoadingEvent += LoadingEvent;
            await CheckAndSetUsernameEnabled();

            string wUsername;
            if (GlobalConstants.SystemType == SystemType.TestSystem)
                wUsername = "TestUser";
            else
                wUsername = await _systemService.GetWindowsUsername();

            UserName = wUsername;
            Password = GlobalConstants.SystemType == SystemType.TestSystem ? "<TEST_PASSWORD>" : string.Empty;
        }

        private async Task CheckAndSetUsernameEnabled()
        {
            if (GlobalConstants.SystemType != SystemType.LiveSystem || GlobalConstants.UnlockUsername)
            {
                UsernameEnabled = true;
                return;
            }
            else
                UsernameEnabled = await _systemService.IsInternalDomain();
        }

        private string _mainLoadingMsg;

        private void LoadingEvent(object sender, LoadingMessageEventArgs args)
        {
            _mainLoadingMsg = args.Message;
            LoadingMessage = args.Message;
        }

        private MvxSubscriptionToken _messengerToken;

        private void SchemaManagerProgress(PrineroSchemaManagerMessage args)
        {
            if (args.IsSubStep)
            {
                Progress = args.Progress;
            }
            else
            {
                LoadingMessage = $"{_mainLoadingMsg}\n\nSchema: {args.ActStep}/{args.MaxSteps}";
            }
        }

        #endregion
    }
}

using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.Common.MvvmCross.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NodaMoney;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Login;
using MisaNor.Core.ViewModels.Pdf;

namespace MisaNor.Core.ViewModels.Users
{
    /// <summary>
    /// ViewModel des Aussendienstlers
    /// </summary>
    public class UserProfileViewModel : BaseNavigationViewModel, IMvxViewModel<UserProfileViewModel.Parameter>
    {
        private readonly ITravelReportService _reportService;
        private readonly ITravelReportService _travelReportService;
        /// <summary>View model initialization parameters.</summary>
        public class Parameter
        {
            public string UserId { get; internal set; }
        }
        /// <summary>
        /// navigation parameter of this view
        /// </summary>
        /// <value>The navigation parameter.</value>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        private User _currentUser;
        /// <summary>
        /// der aktuelle Außendienstler
        /// </summary>
        public User CurrentUser
        {
            get { return _currentUser; }
            set
            {
                _currentUser = value;
                // Title follows the user: a null user shows the placeholder name instead of an
                // empty header.
                Title = CurrentUser != null ? CurrentUser.Name : "Name des Außendienstlers";
                RaisePropertyChanged(() => CurrentUser);
                RaisePropertyChanged(() => LeftContingent);
            }
        }
        
        private IList<NavigationItem> _navigationItems;
        /// <summary>
        /// Items für die Navigaitonbar (z.B. Settings, Logout)
        /// </summary>
        public IList<NavigationItem> NavigationItems
        {
            get => _navigationItems;
            set
            {
                _navigationItems = value;
                RaisePropertyChanged(() => NavigationItems);
            }
        }

        private int _usedContingentForPieChart;
        /// <summary>
        /// Für das Kreisdiagramm. Wert von 0 bis 360. Die Abbildung des Kreises muss mal 2 genommen werden.
        /// </summary>
        public int UsedContingentForPieChart
        {
            get => _usedContingentForPieChart;
            set
            {
                _usedContingentForPieChart = value;
                RaisePropertyChanged(() => UsedContingentForPieChart);
            }
        }

        /// <summary>
        /// Das verbleibende Kontingent für die Anzeige
        /// </summary>
        public Money LeftContingent
        {
            get
            {
                // Both contingent values must be present; if either is missing the displayed
                // remainder falls back to zero rather than a partial value.
                if ((CurrentUser != null) && (CurrentUser.PersonalCustomer != null) 
                    && CurrentUser.PersonalCustomer.ContingentPlus.HasValue && CurrentUser.PersonalCustomer.ContingentIs.HasValue)
                {
                    Money contingentPlus = CurrentUser.PersonalCustomer.ContingentPlus.Value;
                    Money contingentIs = CurrentUser.PersonalCustomer.ContingentIs.Value;
                    // Remaining budget is ContingentPlus minus ContingentIs, e.g. 6650 minus 22.50
                    // gives 6627.50; it goes negative once more has been used than granted.
                    return Money.Subtract(contingentPlus, contingentIs);
                }
                else return new Money(0L); //0
            }
        }

        private bool _hasCar;
        public bool HasCar
        {
            get => _hasCar;
            set
            {
                _hasCar = value;
                RaisePropertyChanged(() => HasCar);
            }
        }

        private Car _car;
        public Car Car
        {
            get => _car;
            set
            {
                _car = value;
                RaisePropertyChanged(() => Car);
            }
        }

        private int _milesEnd;
        public int MilesEnd
        {
            get => _milesEnd;
            set
            {
                _milesEnd = value;
                RaisePropertyChanged(() => MilesEnd);
            }
        } 

        private bool _showCompanyCarInformation;
        public bool ShowCompanyCarInformation
        {
            get => _showCompanyCarInformation;
            set
            {
                _showCompanyCarInformation = value;
                RaisePropertyChanged(() => ShowCompanyCarInformation);
            }
        }

        public string CarType
        {
            get
            {
                if (Car != null)
                    return Car.IsPrivateCar ? "Privatfahrzeug" : "Firmenfahrzeug";
                // No car gives an empty label so the view shows nothing rather than a type.
                return "";
            }
        }

        public string Insurance
        {
            get
            {
                // Private cars and any insurance value other than the two listed give an empty
                // string.
                if (Car != null && !Car.IsPrivateCar)
                {
                    switch (Car.Insurance)
                    {
                        case CarInsuranceType.Individual:
                            return "Individual-Versteuerung";
                        case CarInsuranceType.Blanket:
                            return "Pauschal-Versteuerung";
                    }
                }
                return "";
            }
        }

        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Initialisiert den View-Model mit den benötigten Services
        /// </summary>
        /// <param name="popupCreator"></param>
        /// <param name="userService"></param>
        /// <param name="reportService"></param>
        /// <param name="travelReportService"></param>
        /// <param name="navigationService"></param>
        public UserProfileViewModel(IPopupCreator popupCreator, IUserService userService, ITravelReportService reportService, ITravelReportService travelReportService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            _navigationService = navigationService;
            _reportService = reportService;
            _travelReportService = travelReportService;
        }

        /// <summary>
        /// Initialisiert die Parameter für das UserProfileViewModel
        /// </summary>
        /// <param name="parameter"></param>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        /// <summary>
        /// Initialsiert den User des ViewModels
        /// </summary>
        /// <returns></returns>
        public override async Task Initialize()
        {
            await base.Initialize();

            //Wenn nicht der Profilview des aktuellen Benutzers angezeigt werden soll
            //überschreibe den aktuellen Benutzer.
            //sonst einfach den aktuell eingeloggten Benutzer verwenden
            if (NavigationParameter.UserId != null)
            {
                // An explicit UserId shows another user's profile, so Logout is left out of the
                // navigation because it would end the viewer's own session.
                CurrentUser  = await UserService.GetUserById(NavigationParameter.UserId);
                NavigationItems = CreateNavigationItems(false);
            }
            else
            {
                //Der aktuell eingeloggte User des UserService
                CurrentUser = UserService.CurrentUser;
                // Without a UserId the logged-in user is shown and may log out from here.
                NavigationItems = CreateNavigationItems(true);
            }

            // Must run after CurrentUser is set, since the angle is read from that user's
            // contingent values.
            UsedContingentForPieChart = CalculateUsedContingentNumber();

            // CurrentUser must not be null here; a failed lookup by id would throw. The car is
            // looked up by DistrictId, not by user id.
            InitCar(CurrentUser.DistrictId);
        }

        /// <summary>
        /// Async void: Initialize does not wait for the car, so car properties fill in after the
        /// page has already shown, and exceptions here are not returned to the caller.
        /// </summary>
        public async void InitCar(string userId)
        {
            Car = await UserService.GetCarForUser(userId);
            if (Car == null)
            {
                HasCar = false;
                return;
            }
            HasCar = true;
            ShowCompanyCarInformation = !Car.IsPrivateCar;
			// CarType and Insurance are computed from Car, so they need their own change
			// notifications once Car is known.
			RaisePropertyChanged(() => CarType);
            RaisePropertyChanged(() => Insurance);

            // Mileage is only fetched for company cars; for private cars MilesEnd keeps its
            // previous value.
            if(!Car.IsPrivateCar)
                MilesEnd = await _travelReportService.GetStartKilometresForCar();
        }

        /// <summary>
        /// Erstellt die Navigation-Items zu andere Views von diesem View aus.
        /// </summary>
        /// <returns>Eine Liste von NavigationItems</returns>
        private IList<NavigationItem> CreateNavigationItems(bool showLogout)
        {
            NavigationItem[] navigationItems =
            {
                new NavigationItem("Einstellungen", "/Assets/userprofile/user_settings.png", typeof(UserSettingsViewModel)),
                new NavigationItem("Hilfe", "/Assets/userprofile/user_help.png", typeof(UserManualViewModel)),
            };
            if (showLogout)
            {
                // Union compares NavigationItem instances, so the new logout item is always
                // appended and the list ends up with three entries.
                return navigationItems.Union(new[]
                {
					new NavigationItem("Abmelden", "/Assets/userprofile/user_logout.png", typeof(LoginViewModel)),
                }).ToList();
            }
            // The array is returned as IList, so callers cannot add items to this two-entry list.
            return navigationItems;
        }

        /// <summary>
        /// Berechnet das verbrauchte Kontingent in Prozent für das Kreisdiagramm
        /// </summary>
        /// <returns></returns>
        private int CalculateUsedContingentNumber()
        {
            /*
             * Beispiel: ContingentPlus = 6650 und ContingentIs = 22,50
             * die Anzeige des UsedContingent soll zwischen 0° und 360° oder 0% und 100% sein
             * 6650€ = 360°, 1€ = 360/6650, 22,50€*(360/6650)=1,22°
             * 
             * Im Kreisdiagramm muss der Winkel aber noch mal 2 genommen werden, da der Winkel immer 
             * von 3h aus nach links, oben, rechts ... geht.
             */

            if ((CurrentUser != null) && (CurrentUser.PersonalCustomer != null) && 
                CurrentUser.PersonalCustomer.ContingentIsValue.HasValue && CurrentUser.PersonalCustomer.ContingentPlusValue.HasValue)
            {
                decimal partValue = CurrentUser.PersonalCustomer.ContingentIsValue.Value;
                decimal wholeValue = CurrentUser.PersonalCustomer.ContingentPlusValue.Value;
                // Guards against division by zero when nothing is granted, and skips the
                // calculation when nothing is used.
                if (wholeValue == 0 || partValue == 0)
                {
                    return 0;
                }
                decimal ratio = partValue / wholeValue;
                // Maps used/granted onto 0..360 degrees, e.g. 22.50 / 6650 * 360 rounds to 1;
                // usage above the budget gives more than 360.
                return Convert.ToInt32(ratio * 360);
            }
            return 0;
        }

        /// <summary>
        /// Öffnet die Hilfestellung/Handbuch für den Benutzer
        /// </summary>
        public void OpenPdf(string path)
        {
            this.NavigateTo<PdfViewModel,PdfViewModel.Parameter>(new PdfViewModel.Parameter
            {
                Path = path,
                Title = "Benutzerhandbuch",
                ShowTitle = true,
                SinglePage = true
            });
        }

        /// <summary>
        /// Schaut welcher Wert aus dem args übergeben wurde und springt in den anderen View
        /// </summary>
        /// <param name="data">Wert des DataTemplates (hier mit CommandParameter VM)</param>
        public async void SwitchToViewCommand(object data)
        {
            NavigationItem navItem = data as NavigationItem;
            if (navItem != null)
            {
                // Logout has to succeed before going to the login page; on failure the user stays
                // here and sees an error.
                if (navItem.ViewModel == typeof(LoginViewModel))
                {
                    if (!await UserService.Logout())
                    {
                        PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Abmeldung war nicht erfolgreich. Bitte versuchen Sie es später erneut."));
                        return;
                    }
                }
                await _navigationService.Navigate(navItem.ViewModel);
            }
        }
    }
}

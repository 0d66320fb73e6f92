/*
 * Code-behind for the dashboard page that decides what happens when a navigation tile is clicked.
 * The click handler reads the NavigationItem bound to the clicked element and refreshes the sync
 * state through the view model. It then either rejects the item, asks for dates or a district in a
 * dialog, shows a current-tour dialog, or navigates directly. The view model's IsLoading flag is
 * raised at the start of a click and cleared on the rejecting paths and at the end. When tours are
 * not loaded yet, clearing it moves to the ToursLoaded handler.
 */
using Prinonor.Mvvmcross.Plugins.Popup.UWP;
using System;
using MisaNor.Core.ViewModels.Synchronization;
using MisaNor.UWP.Common.BasePages;
using MvvmCross.Plugin.Messenger;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross.Navigation;
using MisaNor.Core;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Users;
using MisaNor.UWP.Controls.Dialog;
using MvvmCross;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Media;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Reports;
using NodaMoney;
using Windows.UI.Xaml.Input;
using WinRTXamlToolkit.Controls.Extensions;
using ItemClickEventArgs = Windows.UI.Xaml.Controls.ItemClickEventArgs;

namespace MisaNor.UWP.Views.Dashboard
{
    public sealed partial class DashboardView : BasePage
    {
        #region Properties

        public MisaNor.Core.ViewModels.Dashboard.DashboardViewModel ViewModel
        {
            // A hard cast, so it throws if the base page holds a view model of any other type.
            get { return (MisaNor.Core.ViewModels.Dashboard.DashboardViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        #endregion Properties

        #region Events

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Clearing the back stack makes the dashboard the root page, so back navigation cannot
            // return to pages visited before it.
            Frame.BackStack.Clear();
            ResetPageCache();
        }

        #endregion Events

        #region Constructors

        public DashboardView()
        {
            this.InitializeComponent();


            // Set Base Page Properties
            this.ShowsSimpleLoadingDialog = true;
        }

        #endregion Constructors

        #region Methods
        
        #region Permissions

        /// <summary>
        /// Überprüft die Berechtigungen pro Navigationselement und zeigt ggf. auch Zwischendialoge an.
        /// Überprüft auch ob aktuelle Daten Vorhanden sind.
        /// </summary>
        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Raised before the first await so the loading state shows while sync state and
            // permissions are checked.
            ViewModel.IsLoading = true;


            // Uses a soft cast, so a DataContext that is not a NavigationItem gives null and skips
            // the whole handler.
            var navigationItem = ((FrameworkElement)sender).DataContext as NavigationItem;

            if (navigationItem != null)
            {
                // Refreshed before ViewsLocked is read, so the lock decision uses the latest sync
                // state rather than the state from when the page loaded.
                await ViewModel.ReCheckLastSyncState();


                // While views are locked, only synchronization and the user profile stay
                // reachable, so the user can still run the sync that unlocks the rest.
                if (ViewModel.ViewsLocked && navigationItem.ViewModel != typeof(SynchronizationViewModel) && navigationItem.ViewModel != typeof(UserProfileViewModel))
                {
                    Logger.Log($"Incomplete Data. View {navigationItem.ViewModel.FullName} darf nicht aufgerufen werden.", Severity.Warning);
                    ViewModel.ShowErrorMessage("Fehler", "Die Benutzerdaten sind nicht vollständig geladen. Bitte führen Sie zuerst einen Datenabgleich aus.");
                    ViewModel.IsLoading = false;
                    return;
                }

                // A false result rejects the item; any message for the user comes from the view
                // model.
                if (!ViewModel.CheckNavigationElement(navigationItem))
                {
                    ViewModel.IsLoading = false;
                    return;
                }

                // The media view is never opened from here; both loading flags are cleared before
                // returning.
                if (navigationItem.ViewModel == typeof(MediaViewModel))
                {
                    Logger.Log("ViewModelType=" + navigationItem.ViewModel.Name, Severity.Info);
                    ViewModel.ShowErrorMessage("In Arbeit", "Diese Funktion ist in der aktuellen Version noch nicht verfügbar.");
                    ViewModel.IsLoading = false;
                    ViewModel.IsMandatoryLoading = false;
                    return;
                }

                if (navigationItem.ViewModel == typeof(OrderManagementViewModel))
                {
                    var userService = Mvx.IoCProvider.Resolve<IUserService>();


                    // Sales managers and admins choose a date first; other users navigate
                    // directly. If the dialog returns false, the method does not return here and
                    // falls through to the current-tour check below.
                    if (userService.CurrentUser.IsSalesManager || userService.CurrentUserIsAdmin)
                    {
                        // The dialog gets a window from two years before the current UTC time up
                        // to now.
                        var chooseOrderManagementDateDialog = new ChooseOrderManagementDateDialog(DateTime.UtcNow.AddYears(-2),DateTime.UtcNow);
                        var dialogResult = await chooseOrderManagementDateDialog.ShowAsync();

                        if (dialogResult)
                        {
                            ViewModel.DoSwitchToOrderManagementView(chooseOrderManagementDateDialog.Date);
                            return;
                        }
                    }
                    else
                    {
                        ViewModel.SwitchToViewCommand.Execute(navigationItem);
                        return;
                    }
                }
                else if (GlobalConstants.UseCustomerManagementFilter && navigationItem.ViewModel == typeof(CustomerManagementViewModel) && !ViewModel.IsSalesManagerModeActive)
                {
                    // Reached only when the filter constant is on and sales-manager mode is off.
                    // This branch always returns, whichever user type clicked.
                    var userService = Mvx.IoCProvider.Resolve<IUserService>();
                    if (userService.CurrentUser.IsSalesManager || userService.CurrentUserIsAdmin)
                    {
                        var chooseCustomerManagementDistrictDialog = new ChooseCustomerManagementDistrictDialog();
                        var dialogResult = await chooseCustomerManagementDistrictDialog.ShowAsync();
                        // The dialog's result is passed on as the district without any check.
                        string district = dialogResult;
                        ViewModel.DoSwitchToCustomerManagementView(district);
                    }
                    else
                    {
                        ViewModel.SwitchToViewCommand.Execute(navigationItem);
                    }
                    return;
                }
                else if (navigationItem.ViewModel == typeof(ContactReportManagementViewModel))
                {
                    // Unlike the order branch, this dialog is shown to every user, with the same
                    // two-year UTC window.
                    var chooseContactReportManagementDateDialog = new ChooseContactReportManagementDialog(DateTime.UtcNow.AddYears(-2),DateTime.UtcNow);
                    var dialogResult = await chooseContactReportManagementDateDialog.ShowAsync();
                    if (dialogResult)
                    {
                        DateTime dateFrom = chooseContactReportManagementDateDialog.DateFrom;
                        DateTime dateTo = chooseContactReportManagementDateDialog.DateTo;
                        bool showCustomer = chooseContactReportManagementDateDialog.ShowCustomerContactReports;
                        bool showCustomerInterestedParty = chooseContactReportManagementDateDialog.ShowInterestedPersonReports;
                        bool showInternal = chooseContactReportManagementDateDialog.ShowInternalContactReports;

                        ViewModel.DoSwitchToContactReportsManagementView(dateFrom, dateTo,showCustomer,showCustomerInterestedParty,showInternal);
                    }
                    else
                    {
                        // If the dialog is cancelled, default values are used: from 1 January
                        // three years back until now, with all three report kinds shown. For
                        // example, if now falls in year Y, dateFrom is 1 January of Y−3.
                        var dateTo = DateTime.UtcNow;
                        var dateFrom = new DateTime(dateTo.AddYears(-3).Year, 1,1);
                        ViewModel.DoSwitchToContactReportsManagementView(dateFrom,dateTo,true,true,true);
                    }
                    return;
                }

                // The view model decides whether this item needs a tour chosen before navigating.
                var showTourDialog = await ViewModel.ShowCurrentTourDialog(navigationItem);
                if (showTourDialog)
                {
                    // Tours are still loading, so the dialog is deferred to the ToursLoaded event.
                    // IsLoading stays true until that handler runs.
                    if (ViewModel.Tours == null)
                    {
                        ViewModel.ToursLoaded += ToursLoaded;
                        return;
                    }
                    else
                    {
                        var currentTourDialog = new CurrentTourDialog { ChooseTourCommand = ViewModel.CurrentTourCommand, Tours = ViewModel.Tours };
                        var showCompanyInformation = await currentTourDialog.ShowAsync();
                    }
                }
                else
                {
                    // Items that need no tour dialog navigate through the view model's command.
                    ViewModel.SwitchToViewCommand.Execute(navigationItem);
                }

                ViewModel.IsLoading = false;
            }
        }

        private async void ToursLoaded(object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler run once per deferred click. Without this,
            // every later load would reopen the dialog and repeated clicks would stack handlers.
            ViewModel.ToursLoaded -= ToursLoaded;
            var currentTourDialog = new CurrentTourDialog { ChooseTourCommand = ViewModel.CurrentTourCommand, Tours = ViewModel.Tours };
            var showCompanyInformation = await currentTourDialog.ShowAsync();

            ViewModel.IsLoading = false;
        }

        #endregion Permissions

        private void OnUserIndicationsListViewItemClick(object sender, ItemClickEventArgs e)
        {
            // The clicked data item is passed unchanged as the command parameter.
            ViewModel.SwitchToPendingUserIndicationViewCommand.Execute(e.ClickedItem);
        }

        private void RemoveUserMessageIndication_OnClick(object sender, RoutedEventArgs e)
        {
            // The message text is not bound to the button. It is recovered from the TextBlock that
            // sits next to the button in the same parent panel.
            string indicationMessage = null;
            var stackPanel = ((sender as Button)?.Parent) as FrameworkElement;
            var children = stackPanel?.GetChildren();

            // Every child is visited and each TextBlock overwrites the previous value, so the last
            // TextBlock wins.
            foreach (var child in children)
            {
                var textBlock = child as TextBlock;

                if (textBlock != null)
                    indicationMessage = textBlock.Text;
            }

            // Stays null if the panel holds no TextBlock.
            ViewModel.RemoveIndication(indicationMessage);
        }

        #endregion Methods
    }
}

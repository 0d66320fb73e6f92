using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Synchronization;
using MisaNor.Core.ViewModels.Users;
using MisaNor.Core.Wrapper.Users;
using MisaNor.Tests.Session;
using MvvmCross.ViewModels;
using Prinonor.MvvmCross.Plugins.Popup;
using Xunit;

namespace MisaNor.Tests.Dashboard
{
    /// <summary>
    /// What the Dashboard's and the profile's pages do on a click (007 DashboardView and
    /// UserProfileView ButtonBase_OnClick), on top of AppSession.
    /// </summary>
    internal static class DashboardClicks
    {
        /// <summary>
        /// A tile as DashboardView.ButtonBase_OnClick handles it: the sync-state lock, the view
        /// model's permission check, then the tour dialog or the navigation. Without a current
        /// tour the dialog's choice is the tour given by its identifier.
        /// </summary>
        public static async Task<IMvxViewModel> Click(this AppSession session, string tile, string tour = null)
        {
            var dashboard = Assert.IsType<DashboardViewModel>(session.Shown);
            var item = dashboard.NavigationItems.Single(navigationItem => navigationItem.Name == tile);
            await session.Do(async () =>
            {
                await dashboard.ReCheckLastSyncState();
                if (dashboard.ViewsLocked && item.ViewModel != typeof(SynchronizationViewModel) && item.ViewModel != typeof(UserProfileViewModel))
                {
                    dashboard.ShowErrorMessage("Fehler", "Die Benutzerdaten sind nicht vollständig geladen. Bitte führen Sie zuerst einen Datenabgleich aus.");
                }
                else if (dashboard.CheckNavigationElement(item))
                {
                    if (await dashboard.ShowCurrentTourDialog(item))
                    {
                        Tour chosen = dashboard.Tours.Single(t => t.TourIdentifier == tour);
                        dashboard.CurrentTourCommand.Execute(chosen.Id);
                    }
                    else
                    {
                        dashboard.SwitchToViewCommand.Execute(item);
                    }
                }
            });
            return session.Shown;
        }

        /// <summary>
        /// The page's back button.
        /// </summary>
        public static Task Back(this AppSession session)
        {
            var shown = (BaseNavigationViewModel)session.Shown;
            return session.Do(() => shown.GoBackCommand.Execute(null));
        }

        /// <summary>
        /// Presses the Yes button of the last popup.
        /// </summary>
        public static Task Yes(this AppSession session)
        {
            PopupOptions popup = session.Setup.PopupCreator.Last;
            return session.Do(() => popup.YesButtonDelegate());
        }

        /// <summary>
        /// Logs out through the profile and in again: the Dashboard is built anew on the
        /// synchronised data.
        /// </summary>
        public static async Task<DashboardViewModel> LogInAgain(this AppSession session, string user, string password)
        {
            var profile = Assert.IsType<UserProfileViewModel>(await session.Click("Anwenderprofil"));
            await session.Do(() => profile.SwitchToViewCommand(profile.NavigationItems.Single(item => item.Name == "Abmelden")));
            return Assert.IsType<DashboardViewModel>(await session.LogIn(user, password));
        }

        /// <summary>
        /// What a row of the sales groups shows first: the district, the group or the total.
        /// </summary>
        public static string Row(UserManagementWrapper row)
        {
            return (row as UserManagementUser)?.User.DistrictId ?? (row as UserManagementHeader)?.Title ?? ((UserManagementSummary)row).Title;
        }
    }
}

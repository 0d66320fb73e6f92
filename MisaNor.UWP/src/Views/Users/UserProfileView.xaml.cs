/*
 * Code-behind for the user profile page, which turns navigation-item clicks into view model calls.
 * The item named "Hilfe" copies the packaged help.pdf into the app's local folder and gives that
 * copy's path to UserProfileViewModel.OpenPdf. Every other item goes to SwitchToViewCommand. If
 * anything fails while copying or opening, the notification is set and the error is logged.
 */
using System;
using System.Diagnostics;
using MisaNor.Core.ViewModels.Users;
using MisaNor.UWP.Common.BasePages;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross.Navigation;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Views.Users
{
    public sealed partial class UserProfileView : BasePage
    {
        public new UserProfileViewModel ViewModel
        {
            get => (UserProfileViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public UserProfileView()
        {
            this.InitializeComponent();
        }

        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be a NavigationItem, and dispatch depends
            // only on its Name.
            var navigationItem = ((FrameworkElement) sender).DataContext as NavigationItem;
            if (navigationItem.Name == "Hilfe")
            {
                try
                {
                    // ReplaceExisting overwrites any earlier local copy, so each open uses the
                    // current packaged file.
                    var file =
                        await StorageFile
                            .GetFileFromApplicationUriAsync(new Uri("ms-appx:///Content/help.pdf"));
                    //Touch Help nach ApplicationData kopieren.
                    await file.CopyAsync(ApplicationData.Current.LocalFolder, "help.pdf",
                        NameCollisionOption.ReplaceExisting);


                    var localFolder = ApplicationData.Current.LocalFolder;

                    // The local copy is fetched again by name so that OpenPdf gets a path in the
                    // local folder, not one inside the app package.
                    StorageFile storageFile = await localFolder.GetFileAsync("help.pdf");

                    ViewModel.OpenPdf(storageFile.Path);

                    // On success, clears any notification left by an earlier failed attempt.
                    ViewModel.Notification = null;
                }
                catch (Exception exception)
                {
                    ViewModel.Notification = "Das PDF konnte nicht gefunden werden.";
                    // Both the message and the stack trace are logged at Error severity, as two
                    // separate entries.
                    Logger.Log(exception.Message, Severity.Error);
                    Logger.Log(exception.StackTrace, Severity.Error);
                }
            }
            else
            {
                ViewModel.SwitchToViewCommand(navigationItem);
            }
        }
    }
}

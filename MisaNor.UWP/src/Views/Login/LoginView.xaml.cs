/*
 * Code-behind for the login page. It turns on the simple loading dialog, clears the navigation
 * back stack on arrival, and runs the login command when Enter is pressed in a text box, after
 * copying the typed username and password into the view model.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.ViewModels.Login;
using MisaNor.UWP.Common.BasePages;

namespace MisaNor.UWP.Views.Login
{
    public sealed partial class LoginView : BasePage
    {
        public new LoginViewModel ViewModel
        {
            get => (LoginViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public LoginView()
        {
            this.InitializeComponent();
            ShowsSimpleLoadingDialog = true;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Clearing the back stack after the base call drops every page visited before login,
            // so Back cannot return to them.
            this.Frame.BackStack.Clear();
        }


        private void TextBox_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                // Both fields are copied from the controls right before login, so the command sees
                // exactly what is typed when Enter is pressed.
                ViewModel.UserName = Username.Text;
                ViewModel.Password = Password.Password;
                // Marking the key handled stops Enter from routing further up the element tree.
                e.Handled = true;
                ViewModel.LoginCommand.Execute(null);
            }
        }
    }
}

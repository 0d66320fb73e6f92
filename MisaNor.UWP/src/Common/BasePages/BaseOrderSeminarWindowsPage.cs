/*
 * Base page for the seminar ordering flow that lets the user abandon the current order. The cancel
 * handler either cancels at once when the basket is empty or asks for confirmation in a dialog
 * whose affirmative command runs the same cancel routine. Cancelling hands the frame's back stack
 * and two seminar recording types to BackstackHelper.RemoveViews, awaits DeleteCurrentOrder(true)
 * and then navigates back.
 */
using System;
using MvvmCross.ViewModels;
using Windows.UI.Popups;
using MisaNor.Core.ViewModels.Navigation;
using System.Collections.Generic;
using MisaNor.UWP.Application;

namespace MisaNor.UWP.Common.BasePages
{
    public class BaseOrderSeminarWindowsPage : BasePage
    {
        /// <summary>
        /// Reinterprets the page's ViewModel; the cast throws InvalidCastException if the page is
        /// bound to a view model of another type.
        /// </summary>
        public BaseOrderCustomerNavigationViewModel BaseViewModel
        {
            get { return (BaseOrderCustomerNavigationViewModel) ViewModel; }
            set { ViewModel = value; }
        }

        public async void CancelBtn_OnClick(object sender, EventArgs e)
        {
            // An empty basket needs no confirmation, so the cancel routine is called directly with
            // a null command, which it never reads.
            if (BaseViewModel.IsShoppingBasketEmpty(true))
            {
                CancelButtonClicked(null);
            }
            else
            {
                var messageDialog = new MessageDialog("Es befinden sich Artikel im Warenkorb. Der aktuelle Auftrag wird verworfen. Fortfahren?", "Achtung");

                var okBtn = new UICommand("Ja, Auftrag löschen");
                okBtn.Invoked = CancelButtonClicked;
                messageDialog.Commands.Add(okBtn);

                // This command has no Invoked handler, so choosing it only closes the dialog and
                // leaves the order as it is.
                var cancelBtn = new UICommand("Nein, Auftrag nicht löschen");
                messageDialog.Commands.Add(cancelBtn);

                await messageDialog.ShowAsync();
            }
        }

        private async void CancelButtonClicked(IUICommand command)
        {
			// Navigation so remove pages at backstack, which causes error.
			// https://stackoverflow.com/questions/33470113/how-to-remove-pages-from-the-back-stack-in-a-universal-windows-app/33470528
			// https://stackoverflow.com/questions/37255934/uwp-remove-navigated-pages-from-backstack
			IList<Windows.UI.Xaml.Navigation.PageStackEntry> backStack = Frame.BackStack;
			List<Type> components = new List<Type>() {
				typeof (MisaNor.Core.ViewModels.Seminars.RecordSeminarSummaryViewModel),
				typeof (MisaNor.Core.ViewModels.Seminars.RecordSeminarViewModel),
			};

			// The back stack is handled before the order is deleted and before GoBack, so the
			// backward navigation works on the stack as RemoveViews leaves it.
			BackstackHelper.RemoveViews (backStack, components);

			await BaseViewModel.DeleteCurrentOrder(true);
            
			Frame.GoBack();
        }
    }
}

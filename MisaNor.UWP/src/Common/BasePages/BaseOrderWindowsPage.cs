/*
 * Base page for the article ordering flow that lets the user abandon the current order. The cancel
 * handler checks the basket with IsShoppingBasketEmpty(false). If the basket holds articles, a
 * confirmation dialog is shown and only its affirmative command runs the cancel routine.
 * Cancelling passes the back stack and the three order recording view types to
 * BackstackHelper.RemoveViews, awaits DeleteCurrentOrder(false) and then calls Frame.GoBack.
 */
using System;
using MvvmCross.ViewModels;
using Windows.UI.Popups;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.UWP.Application;
using System.Collections.Generic;

namespace MisaNor.UWP.Common.BasePages
{
    public class BaseOrderWindowsPage : BasePage
    {
        /// <summary>
        /// Casts the page's ViewModel; binding a view model that is not a
        /// BaseOrderCustomerNavigationViewModel makes the getter throw.
        /// </summary>
        public BaseOrderCustomerNavigationViewModel BaseViewModel
        {
            get { return (BaseOrderCustomerNavigationViewModel) ViewModel; }
            set { ViewModel = value; }
        }

        public async void CancelBtn_OnClick(object sender, EventArgs e)
        {
            if (BaseViewModel.IsShoppingBasketEmpty(false))
            {
                // With an empty basket there is nothing to lose, so the routine runs without a
                // dialog and with a null command argument.
                CancelButtonClicked(null);
            }
            else
            {
                var messageDialog = new MessageDialog("Es befinden sich Artikel im Warenkorb. Der aktuelle Auftrag wird verworfen. Fortfahren?", "Achtung");

                var okBtn = new UICommand("Ja, Auftrag löschen");
                okBtn.Invoked = CancelButtonClicked;
                messageDialog.Commands.Add(okBtn);

                // No Invoked handler is attached, so picking this button just dismisses the
                // dialog.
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
                typeof (MisaNor.UWP.Views.Orders.RecordOrderView),
                typeof (MisaNor.UWP.Views.Orders.RecordOrderSummaryView),
                typeof (MisaNor.UWP.Views.Orders.RecordOrderDeliveryInfoView),
			};

			// Runs before GoBack so the navigation sees the back stack only after RemoveViews has
			// processed these three view types.
			BackstackHelper.RemoveViews (backStack, components);

			await BaseViewModel.DeleteCurrentOrder(false);
            
			Frame.GoBack();
        }
    }
}

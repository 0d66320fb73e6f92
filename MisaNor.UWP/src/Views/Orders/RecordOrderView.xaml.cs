/*
 * Code-behind for the order-recording page. Two buttons switch the view model's order type between
 * with-visit and without-visit. The contact-report button asks for confirmation when the order has
 * changed or the basket holds items. The summary button opens a customer chooser first if no
 * customer is chosen yet. The view model's choose-customer event is handled here and detached when
 * the page is left.
 */
using System;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Dialog;
using MvvmCross.Plugin.Messenger;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class RecordOrderView : BaseRecordUpdateOrderWindowsPage
    {

        /// <summary>
        /// Hides the base ViewModel with a typed one; the getter casts, so it throws if the base
        /// holds a different view model type.
        /// </summary>
        public new RecordOrderViewModel ViewModel
        {
            get => (RecordOrderViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public RecordOrderView()
        {
            InitializeComponent();

        }



        /// <summary>
        /// Detaches the choose-customer handler before the base navigation logic runs, so a page
        /// that has been left no longer opens the dialog when the view model raises the event.
        /// </summary>
        protected override void OnNavigatedFrom(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            ((BaseOrderCustomerNavigationViewModel)this.ViewModel).ShowChooseCustomerDialog -= ViewModelOnShowChooseCustomerDialog;

            base.OnNavigatedFrom(e);
        }

        private void AmB_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentOrderType = OrderType.OrderWithVisit;
        }

        private void AoB_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentOrderType = OrderType.OrderWithoutVisit;
        }

        private async void NewContactReport_Clicked(object sender, EventArgs e)
        {
            // Going to the contact report deletes the order, so confirmation is asked only when
            // data changed or the basket is not empty; otherwise it navigates at once.
            if (((BaseRecordUpdateViewModel)ViewModel).DataHasChanged || !BaseViewModel.IsShoppingBasketEmpty(false))
            {
                var dialog = new MessageDialog("Es befinden sich Artikel im Warenkorb. Der Auftrag wird gelöscht. Wirklich fortfahren?", "Warnung");
                dialog.Commands.Add(new UICommand("Ja, fortfahren und Auftrag löschen")
                {
                    Invoked = ShowCustomerContactReportView
                });
                // This command has no handler, so choosing it just closes the dialog and keeps the
                // order.
                dialog.Commands.Add(new UICommand("Nein, Auftrag nicht löschen"));

                await dialog.ShowAsync();
            }
            else
            {
                ShowCustomerContactReportView(null);
            }
        }

        private async void ViewModelOnShowChooseCustomerDialog(object sender, EventArgs eventArgs)
        {
            var dialog = new ChooseCustomerDialog(ViewModel.CustomerChoosenCommand);

            var customer = await dialog.ShowAsync();

            // A null result means no customer was picked, and then the whole view is closed.
            if (customer == null)
            {
                ViewModel.CloseView();
            }
        }

        /// <summary>
        /// Takes an IUICommand so it fits UICommand.Invoked; the argument is ignored, which is why
        /// the direct path passes null.
        /// </summary>
        private void ShowCustomerContactReportView(IUICommand command)
        {
            ViewModel.ShowCustomerContactReportView();
        }

        private async void ShowRecordOrderSummaryView_OnClick(object sender, EventArgs e)
        {
            if (ViewModel.CustomerChoosen)
            {
                ViewModel.OnRecordOrderSummaryViewClickCommand.Execute(null);
            }
            else
            {
                // No command is given here; the picked customer, which may be null if the dialog
                // is dismissed, goes straight to the view model.
                var dialog = new ChooseCustomerDialog(null);

                var customer = await dialog.ShowAsync();
                ViewModel.ShowRecordOrderSummaryAfterCustomerChoosen(customer);
            }
        }
    }
}

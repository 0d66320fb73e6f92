/*
 * Code-behind for the current-tour page, which passes user actions on the customer list to
 * CurrentTourViewModel. The row buttons find their customer through the clicked button's
 * DataContext and then call the view model with that wrapper or its customer id. Item clicks
 * switch ViewModel.SelectedCustomer on and off, and selection changes scroll the chosen row into
 * view. The route-calculation handlers pass start and stop on to MapControl. The tour picker
 * dialog receives the view model's command and tour list.
 */
using System;
using System.Diagnostics;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Views.Tours
{
    public sealed partial class CurrentTourView : BasePage
    {
        /// <summary>
        /// Typed view of the base page's view model. The getter throws InvalidCastException if the
        /// base holds a different view model type.
        /// </summary>
        public new CurrentTourViewModel ViewModel
        {
            get => (CurrentTourViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
        
        private void ViewModelOnStartRouteCalculation(object sender, EventArgs eventArgs)
        {
            MapControl.InitData();
        }

        private void ViewModelOnStopRouteCalculation(object sender, EventArgs eventArgs)
        {
            MapControl.StopCalculation();
        }

        private void ArticleDetailButton_Click(object sender, RoutedEventArgs e)
        {
                var customer = GetWrapperByButton(sender) as CustomerTourWrapper;
                // A sender that is not a button, or a button bound to something other than a
                // CustomerTourWrapper, only writes a debug line.
                if (customer == null)
                {
                    Debug.WriteLine("null");
                }
                else
                    ViewModel.ShowCustomerDetails(customer.Customer.Id);
            
          
        }

        private void OrderReportButton_Click(object sender, EventArgs e)
        {
            // Returns without action when no CustomerTourWrapper can be resolved, so an unbound
            // button does nothing.
            var customer = GetWrapperByButton(sender) as CustomerTourWrapper;
            if (customer == null)
                return;
            ViewModel.ShowContactReport(customer.Customer.Id);
        }
        
        private void ButtonNewOrder_OnClick(object sender, EventArgs e)
        {
            var customer = GetWrapperByButton(sender) as CustomerTourWrapper;
            if (customer == null)
                return;
            ViewModel.DoShowNewOrder(customer);
        }
        
        private void CustomerListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ListView listView))
                return;

            // A cleared selection (null) or an item of another type fails this pattern, so nothing
            // is scrolled.
            if (!(listView.SelectedItem is CustomerTourWrapper customerTourWrapper))
                return;

            listView.ScrollIntoView(customerTourWrapper);
            
        }

        private void CustomerListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var item = e.ClickedItem as CustomerTourWrapper;
            if (item == null)
                return;
            
            // Clicking the already selected customer sets the selection to null, and clicking any
            // other customer selects it.
            ViewModel.SelectedCustomer =
                ViewModel.SelectedCustomer == item ? null : item;
        }
        
        /// <summary>
        /// CustomButton is tried first, then a plain Button. The result is null when the sender is
        /// neither or its DataContext is not a CustomerTourWrapper.
        /// </summary>
        private CustomerTourWrapper GetWrapperByButton(object sender)
        {
            var customButton = sender as CustomButton;
            var button = sender as Button;
            
            if (customButton == null && button == null)
                return null;
            
            return customButton != null ? customButton.DataContext as CustomerTourWrapper : button.DataContext as CustomerTourWrapper;
        }

       
        private async void ShowChooseTour_Click(object sender, EventArgs e)
        {
            var dialog = new CurrentTourDialog()
            {
                ChooseTourCommand = ViewModel.ChangeCurrentTourCommand,
                Tours = ViewModel.Tours
            };

            // The dialog result is not inspected. Choosing a tour is left to
            // ChangeCurrentTourCommand, which the dialog receives.
            var res = await dialog.ShowAsync();
        }
        
        private void AdjustListHeight(object sender, RoutedEventArgs args)
        {
            // Fills the window height left over by the header and footer: a 900-pixel window with
            // a 120-pixel header and 80-pixel footer gives the list 700 pixels.
            CustomerListView.Height = Window.Current.Bounds.Height - Header.ActualHeight - Footer.ActualHeight;
        }
    }
}

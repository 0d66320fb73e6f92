/*
 * Code-behind for an order management page. The filter button opens a dialog over the view model's
 * filters, with the view model as its data context, and highlights the button after the dialog
 * closes if FiltersVisible is true. Clicking a header or section header in the order list toggles
 * it open or closed and refreshes visibility through the view model. It then scrolls that header
 * to the leading edge of the list.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Mvvmcross.Plugins.Popup.UWP;
using MisaNor.Core.Wrapper.Orders.Management;
using Microsoft.Extensions.Logging;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class OrderManagementView : BasePage
    {
        public new OrderManagementViewModel ViewModel
        {
            get { return (OrderManagementViewModel)(base.ViewModel); }
            set { base.ViewModel = value; }
        }
        
        public OrderManagementView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is async void because it is an event handler. Since ShowAsync is awaited, the
        /// button highlight is set only after the dialog has closed.
        /// </summary>
        private async void Filter_OnClick(object sender, EventArgs e)
        {
            var dialog = new OrderManagementFilterDialog(ViewModel.Filters)
            {
                DataContext = ViewModel
            };

            await dialog.ShowAsync();

            FilterButton.IsBackgroundColorSet = ViewModel.FiltersVisible;
        }

        private void OrderList_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var control = sender as ListView;

            if (control == null)
                return;

            // Clicks on any other item type are ignored.
            if (e.ClickedItem is OrderManagementSectionHeader header)
            {
                header.IsOpen = !header.IsOpen;
                ViewModel.FilterVisibility();
                    
                // The scroll comes after the visibility refresh, so the header is aligned against
                // the list's current contents. The null-conditional skips it when OrderList is
                // null.
                OrderList?.ScrollIntoView(header, ScrollIntoViewAlignment.Leading);
                
            }
            else if (e.ClickedItem is OrderManagementHeader header1)
            {
                header1.IsOpen = !header1.IsOpen;
                ViewModel.FilterVisibility();
                
                OrderList?.ScrollIntoView(header1, ScrollIntoViewAlignment.Leading);
            }
        }
    }
}

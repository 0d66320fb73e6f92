/*
 * Shows one order management entry, using its DataContext as the OrderManagementEntry. A tap opens
 * the order detail view. Holding or right-tapping opens a flyout, built once in the constructor,
 * whose only item opens the customer detail view.
 */
using System.Collections.Generic;
using System;
using MisaNor.Core.Wrapper.Orders.Management;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Animation;

namespace MisaNor.UWP.Controls.Orders
{
    public sealed partial class OrderManagementEntryControl : UserControl
    {
        public OrderManagementEntry Entry => DataContext as OrderManagementEntry;
        private readonly ListViewFlyout<Grid> _flyOut;

        public OrderManagementEntryControl()
        {
            InitializeComponent();
            // Entry is read when the action runs rather than at construction, so the action uses
            // whatever DataContext holds at that moment.
            var values = new Dictionary<string, Action>
            {
                {"Kundendetails", () => Entry.ShowCustomerDetailView()},
            };

            _flyOut = new ListViewFlyout<Grid>(values);
        }

        private void ShowFlyout(object sender, object element)
        {
            _flyOut.ShowFlyout(sender, element);
        }

        private void OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

     
        private void OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void OnTapped(object sender, TappedRoutedEventArgs e)
        {
            Entry?.ShowOrderDetailView();
        }
    }
}

/*
 * Shows a user entry in user management and opens a context menu on holding or right-tapping. Each
 * gesture builds a new ListViewFlyout with two entries, anchored at the gesture's original source.
 * The entries run the commands of the UserManagementUser in the DataContext, and do nothing if the
 * DataContext is of another type.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Wrapper.Users;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Users
{
    public sealed partial class UserManagementUserControl : UserControl
    {
        public UserManagementUserControl()
        {
            InitializeComponent();
        }

        private void Content_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void Content_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void ShowPersonalCustomer()
        {
            if (!(DataContext is UserManagementUser wrapper))
                return;

            wrapper.ShowPersonalCustomerCommand.Execute(null);
        }

        private void ShowDetails()
        {
            if (!(DataContext is UserManagementUser wrapper))
                return;

            wrapper.ShowUserDetailCommand.Execute(null);
        }

        private void ShowFlyout(object sender, object element)
        {
            // Each key becomes the visible menu label, and its method runs when that entry is
            // clicked.
            var dic = new Dictionary<string, Action>
            {
                {"zugehöriger Kundendatensatz", ShowPersonalCustomer },
                {"Detailansicht", ShowDetails }
            };

            // A new flyout is created for every gesture, so no flyout state carries over between
            // openings; the sender must be a Grid or null, or the cast inside ShowFlyout throws.
            var flyout = new ListViewFlyout<Grid>(dic);
            flyout.ShowFlyout(sender, element);
        }
    }
}

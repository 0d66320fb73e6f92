/*
 * Shows a context menu on a shopping-cart bill entry whose single item opens bill management for
 * that bill's customer and bill. Unlike a bound property, the entry is taken from the pressed
 * Grid's DataContext each time the menu opens. It is kept in a field until the menu action runs
 * and reads it.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Wrapper.Orders.Management;

namespace MisaNor.UWP.Controls.Orders
{
    public sealed partial class BillShoppingCartEntryTemplateControl : UserControl
    {
        /// <summary>
        /// Set when the menu opens and cleared after the action runs, so it links one menu opening
        /// to its choice.
        /// </summary>
        private BillShoppingCartEntry _holdingBillEntry;
        private readonly ListViewFlyout<Grid> _flyout;

        public BillShoppingCartEntryTemplateControl()
        {
            this.InitializeComponent();
            _flyout = new ListViewFlyout<Grid>(new Dictionary<string, Action>{
                {
                    "Rechnung anzeigen", () =>
                    {
                        Command.Create<ShowBillManagementViewCommand>()
                            .WithCustomerId(_holdingBillEntry.ShoppingCartItem.Bill.CustomerId)
                            .WithBillId(_holdingBillEntry.ShoppingCartItem.BillId).Execute();
                        // Cleared so that the next menu opening cannot act on this entry.
                        _holdingBillEntry = null;
                    }
                }
            });
        }

        private void UIElement_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void UIElement_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void ShowFlyout(object sender, object element)
        {
            // A Grid whose DataContext is another type stores null. A sender that is not a Grid
            // leaves the previous value in place.
            if (sender is Grid gridSender)
                _holdingBillEntry = gridSender.DataContext as BillShoppingCartEntry;
            _flyout.ShowFlyout(sender, element);
        }
    }
}

/*
 * Shows a one-item context menu for a bill entry and, when the item is picked, opens the order
 * that the entry's bill belongs to. Right-tap and hold both go through the same helper, which
 * hands the sender and tapped element to the shared flyout. The menu action reads Entry only when
 * it runs.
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
    public sealed partial class BillManangementEntryControl : UserControl
    {
        private readonly ListViewFlyout<Grid> _flyout;

    /// <summary>
    /// Must hold a bill before the menu item is picked, since its order id is read from Entry.Bill
    /// at that moment.
    /// </summary>
    public BillEntry Entry { get; set; }

    public BillManangementEntryControl()
        {
            this.InitializeComponent();
            // The menu has one item, keyed by its label, which opens the order behind the entry's
            // bill.
            _flyout = new ListViewFlyout<Grid>(new Dictionary<string, Action> { { "Auftrag anzeigen", ShowOrderDetail } });
        }

        private void UIElement_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void UIElement_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        /// <summary>
        /// Mouse and touch paths meet here, so both open the same flyout.
        /// </summary>
        private void ShowFlyout(object sender, object element)
        {
            _flyout.ShowFlyout(sender, element);
        }

        private void ShowOrderDetail()
        {
            Command.Create<ShowOrderDetailFromBillViewCommand>().Execute(Entry.Bill.OrderId);
        }
    }
}

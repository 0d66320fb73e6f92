/*
 * Code-behind for the delivery-info step of updating an order. It turns on the base page's simple
 * saving dialog. When finishing, it strips the update-order pages and the contact report page from
 * the frame's back stack.
 */
using System;
using MisaNor.Core.ViewModels.Orders;
using System.Collections.Generic;
using Windows.UI.Xaml.Navigation;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Views.Reports;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class UpdateOrderDeliveryInfoView : BaseOrderWindowsPage
    {
        public new UpdateOrderDeliveryInfoViewModel ViewModel
        {
            get => (UpdateOrderDeliveryInfoViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public UpdateOrderDeliveryInfoView()
        {
            InitializeComponent();
            ShowsSimpleSavingDialog = true;
        }

        private void OnFinishClicked(object sender, EventArgs e)
        {
            var backStack = Frame.BackStack;

            // Lists this page's own type as well as the earlier update pages and the contact
            // report page.
            var viewsToRemove = new List<Type>
            {
                typeof(UpdateOrderView),
                typeof(UpdateOrderSummaryView),
                typeof(UpdateOrderDeliveryInfoView),
                typeof(NewCustomerContactReportView)
            };

            // Frame.BackStack is the frame's live history, so removals made by the helper change
            // where back navigation goes.
            BackstackHelper.RemoveViews(backStack, viewsToRemove);
        }
    }
}

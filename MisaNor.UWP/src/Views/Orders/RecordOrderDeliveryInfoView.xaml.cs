/*
 * Code-behind for a record-order delivery info page. When finish is clicked, it hands the frame's
 * back stack and three record-order page types to BackstackHelper.RemoveViews.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class RecordOrderDeliveryInfoView : BaseOrderWindowsPage
    {
        public new RecordOrderDeliveryInfoViewModel ViewModel
        {
            get { return (RecordOrderDeliveryInfoViewModel)(base.ViewModel); }
            set { base.ViewModel = value; }
        }
        
        public RecordOrderDeliveryInfoView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This handler only edits the back stack and performs no navigation itself.
        /// </summary>
        private void OnFinishClicked(object sender, EventArgs e)
        {
            var backStack = Frame.BackStack;
            
            // The list includes this page's own type along with RecordOrderView and
            // RecordOrderSummaryView.
            var removeViews = new List<Type>()
            {
                typeof(RecordOrderView),
                typeof(RecordOrderSummaryView),
                typeof(RecordOrderDeliveryInfoView)
            };
            
            BackstackHelper.RemoveViews(backStack, removeViews);
        }
    }
}

/*
 * Code-behind for a delivery-info page that only initializes its markup and exposes the base view
 * model under its concrete type.
 */
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class OrderDeliveryInfoView : BasePage
    {
        public new OrderDeliveryInfoViewModel ViewModel { get => (OrderDeliveryInfoViewModel)base.ViewModel; set => base.ViewModel = value; }

        public OrderDeliveryInfoView()
        {
            InitializeComponent();
        }
    }
}

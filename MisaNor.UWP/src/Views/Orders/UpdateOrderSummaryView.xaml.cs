/*
 * Code-behind for the order-update summary page, which only loads its XAML and exposes the base
 * view model typed as UpdateOrderSummaryViewModel.
 */
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class UpdateOrderSummaryView : BasePage
    {
        public new UpdateOrderSummaryViewModel ViewModel
        {
            get => (UpdateOrderSummaryViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public UpdateOrderSummaryView()
        {
            InitializeComponent();
        }
    }
}

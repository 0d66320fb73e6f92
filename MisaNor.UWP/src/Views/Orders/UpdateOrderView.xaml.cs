/*
 * An order-editing page whose two buttons set whether the order being updated includes a visit.
 * Each button writes OrderWithVisit or OrderWithoutVisit to the view model's CurrentOrderType. The
 * typed ViewModel property reads the base page's view model as an UpdateOrderViewModel.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Wrapper;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.UWP.Controls.Articles;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class UpdateOrderView : BaseRecordUpdateOrderWindowsPage
    {
        /// <summary>
        /// The getter casts directly, so any other view model type on the base page throws here.
        /// </summary>
        public new UpdateOrderViewModel ViewModel
        {
            get => (UpdateOrderViewModel)base.ViewModel;
            set { base.ViewModel = value; }
        }

        public UpdateOrderView() { this.InitializeComponent(); }

        /// <summary>
        /// This handler selects an order with a visit; AoB_OnClick below selects the opposite
        /// value.
        /// </summary>
        private void AmB_OnClick(object sender, RoutedEventArgs e) { ViewModel.CurrentOrderType = OrderType.OrderWithVisit; }

        private void AoB_OnClick(object sender, RoutedEventArgs e) { ViewModel.CurrentOrderType = OrderType.OrderWithoutVisit;}
    }
}

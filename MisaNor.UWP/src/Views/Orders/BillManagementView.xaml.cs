/*
 * Code-behind for a bill list page. It exposes the view model under its concrete type and passes
 * each clicked list item to the view model's ItemClicked.
 */
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class BillManagementView : BasePage
    {
        public new BillManagementViewModel ViewModel { get => (BillManagementViewModel)base.ViewModel; set => base.ViewModel = value; }

        public BillManagementView()
        {
            InitializeComponent();
        }
        private void BillList_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ViewModel.ItemClicked(e.ClickedItem);
        }
    }
}

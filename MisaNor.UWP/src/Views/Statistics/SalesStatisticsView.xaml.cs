/*
 * Sales statistics page that forwards item clicks from its product, customer and detail lists to
 * the view model. Product and customer clicks pass the clicked entry cast to StatisticEntry of the
 * matching tree-member type, while detail clicks pass only the wrapper's Identifier. Leaving the
 * page by back navigation calls ResetPageCache.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.ViewModels.Statistics;
using MisaNor.Core.Wrapper.Statistics;
using MisaNor.UWP.Common.BasePages;
using MvvmCross.ViewModels;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Statistics
{
    public sealed partial class SalesStatisticsView : BasePage
    {
        private const string RegionId = "GBU";
        private const string ProductId = "PU";

        public new SalesStatisticsViewModel ViewModel
        {
            get => (SalesStatisticsViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public SalesStatisticsView()
        {
            InitializeComponent();
            ShowsSimpleLoadingDialog = true;
        }

        private void StatisticListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Because of as, an item of another type reaches ProductItemClicked as null, and the
            // same holds for customer clicks below.
            var wrapper = e.ClickedItem as StatisticEntry<IProductTreeMember>;
            ViewModel.ProductItemClicked(wrapper);
        }

        private void CustomerListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var wrapper = e.ClickedItem as StatisticEntry<ICustomerTreeMember>;
            ViewModel.CustomerItemClicked(wrapper);
        }

        private void StatisticsDetailListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Clicks on items that are not StatisticEntryWrapper are ignored.
            if (e.ClickedItem is StatisticEntryWrapper wrapper) ViewModel.ShowStatisticDetails(wrapper.Identifier);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Forward navigation away leaves the cache untouched.
            if (e.NavigationMode == NavigationMode.Back) ResetPageCache();
        }

    }
}

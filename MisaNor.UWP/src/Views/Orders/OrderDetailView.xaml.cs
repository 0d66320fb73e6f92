/*
 * Code-behind for an order detail page whose list reacts to item clicks. Clicking an article row
 * shows or hides its action buttons, and the last clicked article is remembered so that only one
 * article shows buttons at a time. Clicking a header or section header flips its open flag and
 * then asks the view model to recompute row visibility.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Mvvmcross.Plugins.Popup.UWP;
using MisaNor.Core.Wrapper.Orders.Detail;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class OrderDetailView : BasePage
    {
        public new OrderDetailViewModel ViewModel
        {
            get { return (OrderDetailViewModel)(base.ViewModel); }
            set { base.ViewModel = value; }
        }
        
        public OrderDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts as null, so the first click on an article just shows its buttons and has no
        /// previous article to hide.
        /// </summary>
        private OrderListArticle _clickedItem = null;

        public void ShoppingCartItemsControl_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var control = sender as ListView;

            if (control == null)
                return;
            
            if (e.ClickedItem is OrderListArticle article)
            {
                // If a different article is clicked, the previous article's buttons are hidden and
                // this one's are shown. If the same article is clicked again, its buttons are
                // toggled instead.
                if (_clickedItem != article)
                {
                    if (_clickedItem != null)
                        _clickedItem.ButtonsVisible = false;
                    
                    article.ButtonsVisible = true;
                }
                else
                    _clickedItem.ButtonsVisible = !_clickedItem.ButtonsVisible;

                _clickedItem = article;
            }
            else if (e.ClickedItem is OrderListHeader header)
            {
                header.IsOpen = !header.IsOpen;
                // FilterVisibility runs after the flag flips, so it sees the header's new open
                // state. Section headers follow the same order of steps.
                ViewModel.FilterVisibility();
            }
            else if (e.ClickedItem is OrderListSectionHeader sectionHeader)
            {
                sectionHeader.IsOpen = !sectionHeader.IsOpen;
                ViewModel.FilterVisibility();
            }
        }
    }
}

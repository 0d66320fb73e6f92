/*
 * Handles taps in a seminar order list. Tapping an article shows its buttons and hides those of
 * the article tapped before. Tapping a header or section header toggles it open or closed, then
 * asks the view model to refilter. A window-wide KeyUp handler, attached only while the page is
 * navigated to, clears the Control flag when that key is released.
 */
using MisaNor.Core.ViewModels.Seminars;
using System.Linq.Expressions;
using MisaNor.Core.Wrapper.Orders.Detail;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.UWP.Common.BasePages
{
    public class BaseRecordUpdateSeminarOrderWindowsPage : BaseOrderSeminarWindowsPage
    {
        /// <summary>
        /// Reset to false whenever the Control key is released.
        /// </summary>
        private bool _ctrlPressed;
        /// <summary>
        /// The article whose buttons were last shown, kept so a tap on another article can hide
        /// them.
        /// </summary>
        private OrderSeminarListArticle _clickedItem;

        public new BaseRecordUpdateSeminarViewModel ViewModel
        {
            get => (BaseRecordUpdateSeminarViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The handler is attached on every navigation to the page and detached when it is left.
            CoreWindow.GetForCurrentThread().KeyUp += Main_OnKeyUp;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            CoreWindow.GetForCurrentThread().KeyUp -= Main_OnKeyUp;
            base.OnNavigatedFrom(e);
        }

        private void Main_OnKeyUp(CoreWindow sender, KeyEventArgs args)
        {
            if (args.VirtualKey == VirtualKey.Control)
            {
                _ctrlPressed = false;
            }
        }

        public void ShoppingCartItemsControl_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Clicks raised by anything other than a ListView are ignored.
            var control = sender as ListView;
            if (control == null)
                return;

            // At most one of these casts succeeds for a given item; other item types fall through
            // unhandled.
            var clickedItem = e.ClickedItem as OrderSeminarListArticle;
            var orderListHeader = e.ClickedItem as OrderListHeader;
            var orderListSectionHeader = e.ClickedItem as OrderListSectionHeader;
            if (clickedItem != null)
            {
                // A different article hides the previous one's buttons and shows its own; tapping
                // the same article again toggles its buttons instead.
                if (_clickedItem != clickedItem)
                {
                    if (_clickedItem != null)
                    {
                        _clickedItem.ButtonsVisible = false;
                    }

                    clickedItem.ButtonsVisible = true;
                }
                else
                {
                    _clickedItem.ButtonsVisible = !_clickedItem.ButtonsVisible;
                }

                // Stored even on a repeat tap, so the next tap compares against this article.
                _clickedItem = clickedItem;
            }
            else if (orderListHeader != null)
            {
                orderListHeader.IsOpen = !orderListHeader.IsOpen;
                // Called after the toggle so the filter sees the header's new IsOpen value.
                this.ViewModel.FilterVisibility();
            }
            else if (orderListSectionHeader != null)
            {
                orderListSectionHeader.IsOpen = !orderListSectionHeader.IsOpen;
                // Same refilter as for top-level headers, after the section's IsOpen flips.
                this.ViewModel.FilterVisibility();
            }
        }
    }
}

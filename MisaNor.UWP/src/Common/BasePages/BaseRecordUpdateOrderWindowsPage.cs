/*
 * Extends the order page with keyboard shortcuts and click handling for the shopping cart list.
 * While the page is shown, CoreWindow key handlers track whether Ctrl is held in _ctrlPressed, and
 * Ctrl plus certain digit keys call ChangeSelection with a fixed index. Clicking an article shows
 * its action buttons while hiding those of the article clicked before, so at most one article is
 * expanded through this handler. Clicking a category or section header flips its IsOpen flag and
 * then asks the view model to call FilterVisibility.
 */
using MisaNor.Core.ViewModels.Orders;
using MvvmCross.ViewModels;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Wrapper.Orders.Detail;

 namespace MisaNor.UWP.Common.BasePages
{
    public class BaseRecordUpdateOrderWindowsPage : BaseOrderWindowsPage
    {
        /// <summary>
        /// Casts the base ViewModel for the shortcut and list handlers; a view model of another
        /// type makes the getter throw.
        /// </summary>
        public BaseRecordUpdateViewModel ViewModel
        {
            get { return (BaseRecordUpdateViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The key handlers are attached on every navigation to this page and are
            // detached when the page is left.
            CoreWindow current = CoreWindow.GetForCurrentThread();
            // Removing before adding keeps exactly one subscription even if OnNavigatedTo runs
            // twice without an OnNavigatedFrom in between; removing a handler that is not attached
            // does nothing.
            current.KeyDown -= Main_OnKeyDown;
            current.KeyDown += Main_OnKeyDown;

            current = CoreWindow.GetForCurrentThread();
            current.KeyUp -= Main_OnKeyUp;
            current.KeyUp += Main_OnKeyUp;
            
        }

        protected override void OnNavigatedFrom(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            CoreWindow current = CoreWindow.GetForCurrentThread();
            current.KeyDown -= Main_OnKeyDown;
            current.KeyUp -= Main_OnKeyUp;
            // Resets the flag, since a Ctrl release while another page is shown would never reach
            // Main_OnKeyUp and would leave it stuck true.
            _ctrlPressed = false;
            base.OnNavigatedFrom(e);
        }

        private void Main_OnKeyUp(CoreWindow sender, KeyEventArgs args)
        {
            if (args.VirtualKey == VirtualKey.Control)
            {
                _ctrlPressed = false;
            }
        }

        private bool _ctrlPressed = false;
        /// <summary>
        /// Ctrl state comes only from these key events; the KeyDown that sets the flag also runs
        /// the switch, but Control matches no case, so nothing is selected.
        /// </summary>
        private void Main_OnKeyDown(CoreWindow sender, KeyEventArgs args)
        {
            if (args.VirtualKey == VirtualKey.Control)
            {
                _ctrlPressed = true;
            }

            // Number1 to Number4 map to indices 0 to 3, Number6 to Number8 to 4 to 6, and Number0
            // to 7; for example Ctrl+6 calls ChangeSelection(4), while Number5 and Number9 are
            // ignored.
            switch (args.VirtualKey)
            {
                case VirtualKey.Number1:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(0);
                    break;

                case VirtualKey.Number2:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(1);
                    break;

                case VirtualKey.Number3:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(2);
                    break;

                case VirtualKey.Number4:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(3);
                    break;

                case VirtualKey.Number6:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(4);
                    break;

                case VirtualKey.Number7:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(5);
                    break;

                case VirtualKey.Number8:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(6);
                    break;

                case VirtualKey.Number0:
                    if (!_ctrlPressed)
                        break;
                    ViewModel.ChangeSelection(7);

                    break;
            }
        }

        /// <summary>
        /// Remembers the article whose buttons were last toggled, so the next click on a different
        /// article can hide them.
        /// </summary>
        private OrderListArticle _clickedItem = null;
        public void ShoppingCartItemsControl_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Clicks raised by any sender other than a ListView are ignored.
            if (!(sender is ListView listView))
                return;

            var article = e.ClickedItem as OrderListArticle;
            var categoryHeader = e.ClickedItem as OrderListHeader;
            var sectionHeader = e.ClickedItem as OrderListSectionHeader;

            // Trace: clicking A shows A's buttons; clicking B hides A's and shows B's; clicking B
            // again hides B's, and B stays remembered.
            if (article != null)
            {
                if (_clickedItem != article)
                {
                    if (_clickedItem != null)
                    {
                        _clickedItem.ButtonsVisible = false;
                    }

                    article.ButtonsVisible = true;
                }
                else
                {
                    _clickedItem.ButtonsVisible = !_clickedItem.ButtonsVisible;
                }
                _clickedItem = article;
            }
            else if (categoryHeader != null)
            {
                // The flag is flipped before FilterVisibility runs, so the view model sees the
                // header's new open state.
                categoryHeader.IsOpen = !categoryHeader.IsOpen;

                ViewModel.FilterVisibility();
            }

            else if (sectionHeader != null)
            {
                sectionHeader.IsOpen = !sectionHeader.IsOpen;

                ViewModel.FilterVisibility();
            }
        }
        
    }
}

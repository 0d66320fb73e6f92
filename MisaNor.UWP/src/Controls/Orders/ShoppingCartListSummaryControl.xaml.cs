/*
 * Lets the user change the percentage discount of an order section through a text box or a text
 * block whose DataContext is an OrderListSectionSummary. Leaving the text box parses its plain
 * text and applies it with ChangeAllPercentalDiscounts. Tapping the block raises the discount by
 * one, and right-tapping or holding it opens an EnterAmountDialog limited to 0 to 100. A flag
 * keeps a second dialog from opening while one is being awaited.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Prinonor.Common.Debugging;
using Windows.UI.Xaml.Input;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.UWP.Controls.Dialog;
using MisaNor.UWP.Controls.Text;

namespace MisaNor.UWP.Controls.Orders
{
    public sealed partial class ShoppingCartListSummaryControl : UserControl
    {
        #region Fields

        /// <summary>
        /// True only while an EnterAmountDialog is being awaited, which blocks right-tap and
        /// holding from opening another one.
        /// </summary>
        private bool _popupShowing = false;

        #endregion

        #region Constructor

        public ShoppingCartListSummaryControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Event Handler

        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var currentTextbox = sender as ExtendedTextBox;
            if (currentTextbox == null)
                return;
            var viewModel = currentTextbox.DataContext as OrderListSectionSummary;
            if (viewModel == null)
                return;
            // Text that does not parse is only logged and leaves the discounts unchanged; parsing
            // uses the current culture.
            if (decimal.TryParse(currentTextbox.GetPlainText(), out decimal discount))
            {
                viewModel.ChangeAllPercentalDiscounts(discount);
            }
            else
            {
                Logger.Log($"Kann Value={currentTextbox.GetPlainText()} nicht in decimal parsen");
            }
        }

        private void ExtendedTextBlock_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            var currentTextbox = sender as ExtendedTextBlock;
            if (currentTextbox == null)
                return;
            var viewModel = currentTextbox.DataContext as OrderListSectionSummary;
            // Sections whose percentage is not changeable ignore taps.
            if (viewModel == null || !viewModel.PercentalChangeable)
                return;
            decimal tmpValue = viewModel.PercentalDiscount;
            // Each tap adds one percentage point, e.g. a discount of 5 becomes 6.
            viewModel.ChangeAllPercentalDiscounts(tmpValue + 1);

        }

        /// <summary>
        /// Gets the text from the dialog for the explicit amount.
        /// </summary>
        /// <param name="sender">the sender</param>
        private async void ShowEnterTextDialog(object sender)
        {
            var currentTextbox = sender as ExtendedTextBlock;
            if (currentTextbox == null)
                return;
            var viewModel = currentTextbox.DataContext as OrderListSectionSummary;
            if (viewModel == null || !viewModel.PercentalChangeable)
                return;
            // The flag is set before the await and cleared once the dialog returns, so input
            // during the dialog is ignored.
            _popupShowing = true;
            var dialog = new EnterAmountDialog("Barrabatt ändern", viewModel.PercentalDiscount.ToString(), sender)
            {
                MinValue = "0",
                MaxValue = "100",
                MaxValueWarning = "100 %"
            };
            string result = await dialog.ShowAsync();
            _popupShowing = false;
            // A null result changes nothing.
            if (result == null) return;
            // Blank input resets the discount to 0; TryParse below then fails on it, so no second
            // change follows.
            if (string.IsNullOrWhiteSpace(result)) viewModel.ChangeAllPercentalDiscounts(0);
            decimal tmpValue;
            if (decimal.TryParse(result, out tmpValue))
            {
                viewModel.ChangeAllPercentalDiscounts(tmpValue);
            }
        }

        private void ExtendedTextBlock_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            if (_popupShowing)
                return;
            ShowEnterTextDialog(sender);
        }

        private void ExtendedTextBlock_Holding(object sender, HoldingRoutedEventArgs e)
        {
            if (_popupShowing)
                return;
            ShowEnterTextDialog(sender);
        }

        #endregion

    }
}

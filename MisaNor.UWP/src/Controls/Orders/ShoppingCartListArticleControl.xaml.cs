/*
 * Code-behind for one row of the shopping cart list. Every handler takes the OrderListArticle the
 * row is bound to from a control's DataContext and changes it only through that article's setter
 * methods. The plus and minus buttons and single taps move the fee-based amount, the free amount
 * or the percentage discount by one step. A Holding or RightTapped gesture on a box opens an
 * EnterAmountDialog, parses the returned text as a decimal and hands it to a manual setter. The
 * shared _popupShowing flag makes further hold or right-tap gestures do nothing while a dialog is
 * open.
 */
using MisaNor.Core.Wrapper.Orders.Detail;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using MisaNor.Core;
using MisaNor.UWP.Controls.Dialog;
using NodaMoney;

namespace MisaNor.UWP.Controls.Orders
{
    public sealed partial class ShoppingCartListArticleControl : UserControl
    {
        /// <summary>
        /// True from just before a dialog is created until its ShowAsync completes; every
        /// Show…Dialog method checks it before opening another dialog.
        /// </summary>
        private bool _popupShowing;

        public ShoppingCartListArticleControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Plus and minus buttons share the row's DataContext, so the article is read from the
        /// clicked button; a sender that is not a Button yields null and the handlers then do
        /// nothing.
        /// </summary>
        private OrderListArticle GetArticle(object sender)
        {
            Button button = sender as Button;
            if (button == null) return null;
            return button?.DataContext as OrderListArticle;
        }

        private void AmountFeeBased_Decrement_Clicked(object sender, RoutedEventArgs e)
        {
            OrderListArticle orderArticle = GetArticle(sender);
            if (orderArticle != null)
            {
                // Only computes current minus one; any lower bound, such as stopping at zero, is
                // left to SetAmountFeeBasedByButton.
                int value = orderArticle.AmountFeeBased - 1;
                orderArticle.SetAmountFeeBasedByButton(value);
            }
        }

        private void AmountFeeBased_Increment_Clicked(object sender, RoutedEventArgs e)
        {
            OrderListArticle orderArticle = GetArticle(sender);
            if (orderArticle != null)
            {
                int value = orderArticle.AmountFeeBased + 1;
                orderArticle.SetAmountFeeBasedByButton(value);
            }
        }

        private void AmountFree_Decrement_Clicked(object sender, RoutedEventArgs e)
        {
            OrderListArticle orderArticle = GetArticle(sender);
            if (orderArticle != null)
            {
                // Lower-bound handling is left to SetAmountFreeByButton, as with the fee-based
                // amount.
                int value = orderArticle.AmountFree - 1;               
                orderArticle.SetAmountFreeByButton(value);
            }
        }

        private void AmountFree_Increment_Clicked(object sender, RoutedEventArgs e)
        {
            OrderListArticle orderArticle = GetArticle(sender);
            if (orderArticle != null)
            {
                int value = orderArticle.AmountFree + 1;
                orderArticle.SetAmountFreeByButton(value);
            }
        }

        private void Discount_Decrement_Clicked(object sender, RoutedEventArgs e)
        {
            OrderListArticle orderArticle = GetArticle(sender);
            if (orderArticle != null)
            {
                // Steps the discount by one percentage point, for example 5 to 4, through the same
                // setter the dialog path uses.
                orderArticle.SetPercentalDiscountManually(orderArticle.PercentalDiscount - 1, true);
            }
        }

        private void Discount_Increment_Clicked(object sender, RoutedEventArgs e)
        {
            OrderListArticle orderArticle = GetArticle(sender);
            if (orderArticle != null)
            {
                orderArticle.SetPercentalDiscountManually(orderArticle.PercentalDiscount + 1, true);
            }
        }

        /// <summary>
        /// minValue and maxValue are passed to the dialog as strings; the returned string is given
        /// to the caller unparsed.
        /// </summary>
        private async System.Threading.Tasks.Task<string> ShowEnterTextDialog(string label, string text, object placeAtMe, string minValue = null, string maxValue = null, string maxValueWarning = null)
        {
            // Set synchronously before the first await, so a second gesture handled right after
            // this one already sees the flag.
            _popupShowing = true;
            EnterAmountDialog enterAmountDialog = new EnterAmountDialog(label, text, placeAtMe)
            {
                MinValue = minValue,
                MaxValue = maxValue,
                MaxValueWarning = maxValueWarning
            };
            string result = await enterAmountDialog.ShowAsync();
            // Cleared only after the dialog has returned, which lets the next gesture open a new
            // dialog.
            _popupShowing = false;
            return result;
        }

        private void AmountFeeBasedBox_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowAmountFeeBasedDialog(sender);
        }

        private async void ShowAmountFeeBasedDialog(object sender)
        {
            OrderListArticle orderArticle = AmountFeeBasedBox.DataContext as OrderListArticle;
            // Does nothing when the article is not editable or another dialog is already open.
            if (orderArticle != null && _popupShowing == false && orderArticle.IsEditable)
            {
                var result = await ShowEnterTextDialog("Menge", AmountFeeBasedBox.Text, sender);
                if (result != null)
                {
                    decimal dec = 0;
                    // Parsed with the current culture; text that does not parse, or a null result,
                    // leaves the article unchanged.
                    if (decimal.TryParse(result, out dec))
                    {
                        int val = 0;
                        // decimal.ToInt32 truncates toward zero, so an entry of 12.9 sets 12.
                        if (TryConvertToInt32(dec, out val))
                        {
                            orderArticle.SetAmountFeeBasedManually(val);
                        }
                        else
                        {
                            // A number too large or too small for an int becomes
                            // GlobalConstants.MaxAmount + 1 and is passed to the setter as it is.
                            orderArticle.SetAmountFeeBasedManually(GlobalConstants.MaxAmount + 1);
                        }
                        
                    }
                    
                }
            }
        }

        private async void ShowAmountFreeDialog(object sender)
        {
            OrderListArticle orderArticle = AmountFeeBasedBox.DataContext as OrderListArticle;
            if (orderArticle != null && _popupShowing == false && orderArticle.IsEditable)
            {
                var result = await ShowEnterTextDialog("Menge kostenlos", AmmounFreeBox.Text, sender);
                if (result != null)
                {
                    decimal dec = 0;
                    if (decimal.TryParse(result, out dec))
                    {
                        int val = 0;
                        if (TryConvertToInt32(dec, out val))
                        {
                            orderArticle.SetAmountFreeManually(val);
                        }
                        else
                        {
                            orderArticle.SetAmountFreeManually(GlobalConstants.MaxAmount + 1);
                        }                        
                    }
                    
                }
            }
        }

        /// <summary>
        /// Returns false with intval 0 when val lies outside the int range; otherwise truncates,
        /// for example -2.7 to -2.
        /// </summary>
        public static bool TryConvertToInt32(decimal val, out int intval)
        {
            if (val > int.MaxValue || val < int.MinValue)
            {
                intval = 0;
                return false;
            }

            intval = decimal.ToInt32(val);
            return true;
        }

        /// <summary>
        /// Same flow as the amount dialogs, but a fractional percentage is kept as a decimal and
        /// the dialog is limited to 0 through 100.
        /// </summary>
        private async void ShowCashDiscountDialog(object sender)
        {
            if (_popupShowing == false)
            {
                OrderListArticle orderArticle = CashDiscountBox.DataContext as OrderListArticle;
                if (orderArticle != null && orderArticle.PercentalDiscountEnabled && orderArticle.IsEditable)
                {
                    var result = await ShowEnterTextDialog("Barrabatt", CashDiscountBox.Text, sender, "0", "100");
                    if (result != null)
                    {
                        decimal dec = 0;

                        if (decimal.TryParse(result, out dec))
                        {
                            orderArticle.SetPercentalDiscountManually(dec, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens only when the article allows net discounts. The entered net price is capped at the
        /// gross price, whose formatted value is given as the warning text.
        /// </summary>
        private async void ShowNetDiscountDialog(object sender)
        {
            if (_popupShowing == false)
            {
                OrderListArticle orderArticle = NetPriceBox.DataContext as OrderListArticle;
                if (orderArticle != null && orderArticle.NetDiscountEnabled && orderArticle.IsEditable)
                {
                    var result = await ShowEnterTextDialog("Nettowert", NetPriceBox.Text, sender, "0", orderArticle.GrossPrice.Amount.ToString(), orderArticle.GrossPrice.ToString());
                    if (result != null)
                    {
                        decimal dec = 0;

                        if (decimal.TryParse(result, out dec))
                        {
                            // The parsed decimal becomes a NodaMoney Money through its explicit
                            // conversion before it is set.
                            orderArticle.SetNetPriceManually((Money)dec, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Right-tap and hold both lead to the same dialog, so mouse and touch users reach the same
        /// entry path.
        /// </summary>
        private void AmmounFreeBox_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowAmountFreeDialog(sender);
        }

        private void AmmounFreeBox_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowAmountFreeDialog(sender);
        }

        private void AmountFeeBasedBox_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowAmountFeeBasedDialog(sender);
        }

        private void CashDiscountBox_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowCashDiscountDialog(sender);
        }

        private void CashDiscountBox_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowCashDiscountDialog(sender);
        }

        private void NetPriceBox_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowNetDiscountDialog(sender);
        }

        private void NetPriceBox_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowNetDiscountDialog(sender);
        }

        /// <summary>
        /// A single tap hides the row's step buttons and raises the fee-based amount by one without
        /// opening a dialog.
        /// </summary>
        private void AmountFeeBasedBox_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            OrderListArticle orderArticle = AmountFeeBasedBox.DataContext as OrderListArticle;
            if (orderArticle == null) return;
            orderArticle.ButtonsVisible = false;
            orderArticle.SetAmountFeeBasedByButton((orderArticle.AmountFeeBased + 1));
        }

        /// <summary>
        /// Same as the fee-based tap: hides the buttons and adds one free unit.
        /// </summary>
        private void AmmounFreeBox_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            OrderListArticle orderArticle = AmmounFreeBox.DataContext as OrderListArticle;
            if (orderArticle == null) return;
            orderArticle.ButtonsVisible = false;
            orderArticle.SetAmountFreeByButton((orderArticle.AmountFree + 1));
        }

        /// <summary>
        /// A tap adds one percentage point even when no dialog could open, because
        /// PercentalDiscountEnabled is not checked here.
        /// </summary>
        private void CashDiscountBox_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            OrderListArticle orderArticle = CashDiscountBox.DataContext as OrderListArticle;
            if (orderArticle == null) return;
            orderArticle.ButtonsVisible = false;
            orderArticle.SetPercentalDiscountManually((orderArticle.PercentalDiscount + 1), true);
        }
    }
}

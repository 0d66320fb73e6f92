/*
 * Code-behind for one article row of a seminar list, where the participant count can be changed by
 * buttons, by typing or by tapping the count box. Enter in a text box, a plain tap on a text box
 * and a tap on the count box all send focus to the root Frame through DismissFocus. A long press
 * sets _textBoxHolding, which the next GotFocus reads and clears, so a long press decrements the
 * shown number while a plain tap increments the model's count. Key filtering, focus handling and
 * the detail button all resolve the row's OrderSeminarListArticle from the sender's DataContext.
 */
using System;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using MisaNor.Core;
using MisaNor.Core.Commands.Articles;
using MisaNor.Core.Wrapper.Orders.Detail;
using MvvmCross;

namespace MisaNor.UWP.Controls.Seminars
{
    public sealed partial class SeminarListArticleControl
    {
        /// <summary>
        /// Set by a long press and read once by the next TextBox_OnGotFocus, which always resets it
        /// to false.
        /// </summary>
        private bool _textBoxHolding;
        public SeminarListArticleControl()
        {
            InitializeComponent();
        }

        private void TextBox_OnKeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Enter)
                DismissFocus();
        }

        private void NetPriceTextBox_OnKeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Enter)
                DismissFocus();
        }

        private void TextBox_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            _textBoxHolding = true;
        }


        /// <summary>
        /// The count never goes below 0 here: at 0 the click does nothing.
        /// </summary>
        private void AmountParticipants_Decrement_Clicked(object sender, RoutedEventArgs e)
        {
            var article = GetArticle(sender);
            if (article != null && article.AmountParticipants > 0) --article.AmountParticipants;
        }

        private void AmountParticipants_Increment_Clicked(object sender, RoutedEventArgs e)
        {
            var article = GetArticle(sender);
            if (article != null) ++article.AmountParticipants;
        }

        /// <summary>
        /// Returns null when the sender is not a Button or its DataContext is not an
        /// OrderSeminarListArticle, and both click handlers then do nothing.
        /// </summary>
        private OrderSeminarListArticle GetArticle(object sender)
        {
            var button = sender as Button;
            if (button == null) return null;

            return button.DataContext as OrderSeminarListArticle;
        }

        /// <summary>
        /// Moves keyboard focus to the root Frame, which takes it away from the text box and closes
        /// the on-screen input. Any exception is only written to debug output and is not rethrown.
        /// </summary>
        private void DismissFocus()
        {
            try
            {
                if (Window.Current.Content is Frame rootFrame) rootFrame.Focus(FocusState.Keyboard);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.StackTrace);
            }
        }

        private void TextBox_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Enter, Tab and Backspace pass through untouched, and any other key that is not a
            // top-row or number-pad digit is marked handled so it is not typed.
            if (e.Key != VirtualKey.Enter && e.Key != VirtualKey.Tab && e.Key != VirtualKey.Back)
            {
                if (!(sender is TextBox txtBox)) return;

                if (e.Key >= VirtualKey.Number0 && e.Key <= VirtualKey.Number9 ||
                    e.Key >= VirtualKey.NumberPad0 && e.Key <= VirtualKey.NumberPad9)
                {
                    // Keeps the text to three characters by dropping the oldest one before the new
                    // digit lands: typing 4 into "123" leaves "23", then the box shows "234".
                    if (txtBox.Text.Length >= 3)
                    {
                        txtBox.Text = txtBox.Text.Remove(0, 1);
                        if (!string.IsNullOrWhiteSpace(txtBox.Text)) txtBox.SelectionStart = txtBox.Text.Length;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        private void TextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox txtBox)) return;
            if (!(txtBox.DataContext is OrderSeminarListArticle article)) return;

            // After a long press the shown value is lowered by one and cleared when it reaches
            // zero, so "1" becomes "" and "5" becomes "4". Only the text changes here, not the
            // article.
            if (_textBoxHolding)
            {
                if (double.TryParse(txtBox.Text, out double val))
                {
                    val--;
                    txtBox.Text = Math.Abs(val) < double.Epsilon ? "" : val.ToString();
                }

                txtBox.SelectionStart = txtBox.Text.Length;
            }
            else
            {
                var par = e.OriginalSource;

                // A plain tap on the participant box raises the count by one, and focus is then
                // moved away so the keyboard does not open.
                if (txtBox.FindName("AmountParticipantsBox") == par) ++article.AmountParticipants;

                DismissFocus();
            }

            _textBoxHolding = false;
        }

        private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox txtBox)) return;
            if (!(txtBox.DataContext is OrderSeminarListArticle article)) return;

            var par = e.OriginalSource;

            if (txtBox.FindName("AmountParticipantsBox") == par)
            {
                // Blank text resets the count to 0, and more than four characters resets both the
                // count and the text to GlobalConstants.MaxAmount. Text of one to four characters
                // is left to the binding.
                if (txtBox.Text.Trim().Length == 0)
                {
                    article.AmountParticipants = 0;
                }
                else if (txtBox.Text.Trim().Length > 4)
                {
                    article.AmountParticipants = GlobalConstants.MaxAmount;
                    txtBox.Text = GlobalConstants.MaxAmount.ToString();
                }
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            if (!(btn.DataContext is OrderSeminarListArticle article)) return;

            // Builds the command through the MvvmCross IoC container, hands it the article through
            // RaiseShowDetail, then runs it with the article's id.
            Mvx.IoCProvider.IoCConstruct<ShowArticleDetailViewCommand>().RaiseShowDetail(article).Execute(article.ArticleId);
        }
    }
}

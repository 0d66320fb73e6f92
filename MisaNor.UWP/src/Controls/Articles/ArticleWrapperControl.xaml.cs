/*
 * Shows one article. A tap runs the details command of the bound ArticleWrapper, while a right tap
 * and a press-and-hold both go through ShowFlyout with the element that was actually hit.
 */
using MisaNor.Core.Wrapper.Articles;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Articles
{
    public sealed partial class ArticleWrapperControl : UserControl
    {
        public ArticleWrapperControl()
        {
            this.InitializeComponent();
        }
      
        private void Content_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            ArticleWrapper article = DataContext as ArticleWrapper;
            // DataContext may be unset or of another type, in which case the tap is ignored.
            if (article == null) return;
            article.ShowArticleDetailsCommand.Execute(null);
        }

        private void Content_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            // OriginalSource is the innermost element under the pointer, not this control.
            ShowFlyout(sender, e.OriginalSource);
        }

        private void Content_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void ShowFlyout(object sender, object element)
        {
           
        }
    }
}

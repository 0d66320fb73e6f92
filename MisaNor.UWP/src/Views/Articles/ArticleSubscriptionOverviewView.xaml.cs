/*
 * Code-behind for a BasePage that exposes its view model typed as
 * ArticleSubscriptionOverviewViewModel. The getter casts the base page's ViewModel, and the setter
 * stores the value back into it.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.UWP.Controls.Orders;
using MvvmCross.ViewModels;
using Windows.Data.Pdf;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;

namespace MisaNor.UWP.Views.Articles
{
    public sealed partial class ArticleSubscriptionOverviewView : BasePage
    {
        public ArticleSubscriptionOverviewViewModel ViewModel
        {
            // The explicit cast throws if the base holds a view model of another type.
            get => (ArticleSubscriptionOverviewViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

/*
 * Page code-behind with one property that casts the base page's view model to
 * ProductNavigationViewModel and writes assignments back to the base.
 */
using MisaNor.UWP.Common.BasePages;
using MvvmCross.ViewModels;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Animation;

namespace MisaNor.UWP.Views.Products
{
    public sealed partial class ProductNavigationView : BasePage
    {
        public new ProductNavigationViewModel ViewModel
        {
            get => (ProductNavigationViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

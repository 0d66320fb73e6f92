using MisaNor.Core.ViewModels.Products;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Events;
using MisaNor.UWP.Controls.Helper;
using MisaNor.UWP.Controls.Media;
using MisaNor.UWP.Controls.Products;
using MisaNor.UWP.Controls.TreeView;
using MvvmCross.ViewModels;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Animation;

namespace MisaNor.UWP.Views.Products
{
    public sealed partial class ProductNavigationView : BasePage
    {
        /// <summary>
        /// Hides the base ViewModel with the ProductNavigationViewModel type. The setter stores
        /// into the base unchanged.
        /// </summary>
        public new ProductNavigationViewModel ViewModel
        {
            get => (ProductNavigationViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

/*
 * Page code-behind whose only member re-exposes the base page's view model as
 * ChooseArticleOnTheRiseViewModel.
 */
using MisaNor.Core.ViewModels.Articles;
using MvvmCross.ViewModels;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.Models.Orders;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Orders;
using MvvmCross.ViewModels;
using Windows.UI.Popups;

namespace MisaNor.UWP.Views.Articles
{
    public sealed partial class ChooseArticleOnTheRiseView : BasePage
    {
        /// <summary>
        /// Declared new to hide the base member, but reads and writes still go through the base
        /// value.
        /// </summary>
        public new ChooseArticleOnTheRiseViewModel ViewModel
        {
            get => (ChooseArticleOnTheRiseViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

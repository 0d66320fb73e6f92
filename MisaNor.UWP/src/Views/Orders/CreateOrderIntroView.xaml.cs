/*
 * Page code-behind whose single property returns the base page's view model cast to
 * IntroCreateOrderViewModel and stores assigned values in the base.
 */
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Orders;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using MvvmCross.ViewModels;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class CreateOrderIntroView : BasePage
    {
        public new IntroCreateOrderViewModel ViewModel
        {
            get => (IntroCreateOrderViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

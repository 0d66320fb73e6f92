/*
 * Page code-behind that only gives typed access to the base page's view model as ChoiceViewModel:
 * reads cast it, and writes pass through to the base.
 */
using MisaNor.UWP.Common.BasePages;
using Windows.UI.Xaml.Navigation;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Orders;
using MvvmCross.ViewModels;
using Windows.UI.Popups;

namespace MisaNor.UWP.Views
{
    public sealed partial class ChoiceView : BasePage
    {
        public new ChoiceViewModel ViewModel
        {
            get => (ChoiceViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

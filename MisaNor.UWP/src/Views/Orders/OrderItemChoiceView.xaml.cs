/*
 * Page code-behind that gives typed read and write access to the base page's view model as
 * OrderItemChoiceViewModel.
 */
using MisaNor.Core.ViewModels.Orders;
using MisaNor.UWP.Common.BasePages;
using MvvmCross.ViewModels;

namespace MisaNor.UWP.Views.Orders
{
    public sealed partial class OrderItemChoiceView : BasePage
    {
        public new OrderItemChoiceViewModel ViewModel
        {
            get => (OrderItemChoiceViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

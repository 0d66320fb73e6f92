/*
 * Page code-behind that exposes the base page's view model as SearchCustomerViewModel. The getter
 * casts the stored value, and the setter stores into the base.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MvvmCross.Platforms.Uap.Core;
using MvvmCross.ViewModels;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Search
{
    public sealed partial class SearchCustomerView : BasePage
    {
        public new SearchCustomerViewModel ViewModel
        {
            // A null value passes through the cast, but a view model of another type throws.
            get => (SearchCustomerViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

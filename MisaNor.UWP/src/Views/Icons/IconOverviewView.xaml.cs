/*
 * Page code-behind that exposes the base page's view model cast to IconOverviewViewModel and
 * writes assignments through to the base.
 */
using MisaNor.UWP.Common.BasePages;
using MvvmCross.ViewModels;

namespace MisaNor.UWP.Views.Icons
{
    public sealed partial class IconOverviewView : BasePage
    {
        public new IconOverviewViewModel ViewModel
        {
            get => (IconOverviewViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

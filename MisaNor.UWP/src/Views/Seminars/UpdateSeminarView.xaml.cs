/*
 * Code-behind for the seminar update page: it loads its XAML and exposes the base view model as an
 * UpdateSeminarViewModel.
 */
using MisaNor.Core.Wrapper.Orders;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.ViewModels.Seminars;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Seminars;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MisaNor.UWP.Views.Seminars
{
    public sealed partial class UpdateSeminarView : BaseRecordUpdateSeminarOrderWindowsPage
    {
        public new UpdateSeminarViewModel ViewModel
        {
            // The cast throws InvalidCastException if base.ViewModel holds a different view model
            // type.
            get => (UpdateSeminarViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public UpdateSeminarView()
        {
            InitializeComponent();
        }
    }
}

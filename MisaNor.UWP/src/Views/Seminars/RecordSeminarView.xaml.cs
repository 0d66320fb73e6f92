/*
 * Page for recording a seminar order. When a customer is already chosen, the summary button runs
 * the view model's summary command directly. Otherwise it awaits ChooseCustomerDialog and passes
 * the picked customer to ShowRecordOrderSummaryAfterCustomerChoosen. While the page is current, it
 * watches the view model's PropertyChanged and re-raises IsSeminarSummaryEnabled whenever the
 * customer-loading property changes.
 */
using System;
using System.ComponentModel;
using Windows.UI.Popups;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Seminars;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;
using MisaNor.UWP.Controls.Orders;
using MisaNor.UWP.Controls.Seminars;
using MvvmCross.ViewModels;

namespace MisaNor.UWP.Views.Seminars
{
    public sealed partial class RecordSeminarView : BaseRecordUpdateSeminarOrderWindowsPage
    {
        public new RecordSeminarViewModel ViewModel
        {
            get => (RecordSeminarViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public RecordSeminarView()
        {
            InitializeComponent();
        }

        private async void ShowRecordOrderSeminarSummaryView_OnClick(object sender, EventArgs e)
        {
            if (ViewModel.CustomerChoosen) ViewModel.OnRecordOrderSeminarSummaryViewClickCommand.Execute(null);
            else
            {
                var chooseDialog = new ChooseCustomerDialog(null);
                var selectedCustomer = await chooseDialog.ShowAsync();

                // A null dialog result leaves the view model untouched, so the page stays as it
                // was.
                if (selectedCustomer != null) ViewModel.ShowRecordOrderSummaryAfterCustomerChoosen(selectedCustomer);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            base.OnNavigatedFrom(e);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Lowercasing makes the match independent of the property name's casing.
            var changedProp = args.PropertyName.ToLower();

            if (changedProp.Equals("loadingcustomers"))
                ViewModel.RaisePropertyChanged(() => ViewModel.IsSeminarSummaryEnabled);
        }
    }
}

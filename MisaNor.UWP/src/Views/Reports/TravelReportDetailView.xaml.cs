/*
 * Drives the travel report detail page. It hooks two view-model events while the page is shown,
 * and it asks for a report date through a date picker when the view model reports an invalid date.
 * Row delete buttons are forwarded to view-model commands. Edits to inputs set DataHasChanged on
 * the navigation view model. The receipt-type combo box is filled from the view model's receipt
 * types only when the report is editable.
 */
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Wrapper.Reports;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;
using System;
using System.Collections.Generic;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Reports
{
    public sealed partial class TravelReportDetailView : BasePage
    {

        public new TravelReportDetailViewModel ViewModel
        {
            get => (TravelReportDetailViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public TravelReportDetailView()
        {
            this.InitializeComponent();
            ShowsSimpleLoadingDialog = true;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Unsubscribing here pairs with the subscriptions in OnNavigatedTo, so the handlers do
            // not fire while the page is off screen and are not attached twice when the page is
            // shown again.
            ViewModel.SalesManagerModeDeactivated -= ViewModelOnSalesManagerModeDeactivated;
            ViewModel.DateIsInValid -= ShowDatePickerDialog;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ViewModel.SalesManagerModeDeactivated += ViewModelOnSalesManagerModeDeactivated;
            ViewModel.DateIsInValid += ShowDatePickerDialog;
        }

        private async void ShowDatePickerDialog(object sender, EventArgs eventArgs)
        {
            var args = (TravelReportEventArgs) eventArgs;
            // The dialog is skipped only when the event is not the initial prompt and reports
            // success; an initial request or a failure shows it, with the event's message as its
            // error text.
            if (!args.ShowInitialDialog && args.Success) return;

            // An unset MinCreationDate (DateTime.MinValue) falls back to the current UTC time as
            // the preselected date, while MinCreationDate is still passed as the lower bound and
            // the current UTC time as the upper bound.
            var initialDate = ViewModel.MinCreationDate.Equals(DateTime.MinValue) ? DateTime.UtcNow : ViewModel.MinCreationDate;
            DatePickerDialog datePicker = new DatePickerDialog(initialDate, ViewModel.MinCreationDate, DateTime.UtcNow, ViewModel.ValidDates)
            {
                ErrorMessage = args.Message,
                IncludeHolidays = false,
                IncludeWeekends = false
            };

            bool result = await datePicker.ShowAsync();

            // Confirming creates the report for the picked date; cancelling closes the whole view
            // instead.
            if (result)
            {
                DateTime date = datePicker.Date;
                ViewModel.CreateAndSetTravelReport(date);
            }
            else
            {
                ViewModel.CloseView();
            }
        }

        private void TravelSegmentDelete_Clicked(object sender, EventArgs e)
        {
            CustomButton customButton = sender as CustomButton;
            if (customButton == null) return;
            // Each delete handler marks the data as changed before running its command; the
            // button's DataContext is the bound row item, and if it is not the expected wrapper
            // type the command receives null.
            MarkViewModelAsModified();
            TravelSegmentWrapper travelsegment = customButton.DataContext as TravelSegmentWrapper;
            ViewModel.DeleteSegmentCommand.Execute(travelsegment);
        }

        private void DeleteCar_Clicked(object sender, EventArgs e)
        {
            CustomButton customButton = sender as CustomButton;
            if (customButton == null) return;
            MarkViewModelAsModified();
            CarWrapper carWrapper = customButton.DataContext as CarWrapper;
            ViewModel.RemoveCarCommand.Execute(carWrapper);
        }

        private void DeleteReceipt_Clicked(object sender, EventArgs e)
        {
            CustomButton customButton = sender as CustomButton;
            if (customButton == null) return;
            MarkViewModelAsModified();
            ReceiptWrapper receiptWrapper = customButton.DataContext as ReceiptWrapper;
            ViewModel.RemoveReceiptCommand.Execute(receiptWrapper);
        }

        private void NumericTextBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            MarkViewModelAsModified();
        }

        private void MarkViewModelAsModified()
        {
            // Only a DataContext that is a BaseNavigationViewModel is flagged; any other context
            // leaves nothing marked.
            if (DataContext is BaseNavigationViewModel viewModel) viewModel.DataHasChanged = true;
        }

        private void MarkAsModified(object sender, EventArgs e)
        {
            MarkViewModelAsModified();
        }

        private void MarkAsModified(object sender, RoutedEventArgs e)
        {
            MarkViewModelAsModified();
        }

        private void EndKilometre_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) return;

            CarWrapper carWrapper = tb.DataContext as CarWrapper;
            if (carWrapper == null) return;

            // A value that is not an integer or is below the start reading is replaced by the
            // start reading, e.g. start "1200" and typed "1150" reverts to "1200"; an unparsable
            // StartKilometres leaves startKilometres at 0, so any non-negative end value is kept.
            int endKilometres = 0;
            int startKilometres;
            int.TryParse(carWrapper.StartKilometres, out startKilometres);
            if (!int.TryParse(tb.Text, out endKilometres))
            {
                tb.Text = carWrapper.StartKilometres;
            }
            else if(endKilometres<startKilometres)
            {
                tb.Text = carWrapper.StartKilometres;
            }
        }

        private void InitCombobox(ComboBox comboBox)
        {
            if (comboBox == null) return;
            if (comboBox.Items == null) return;
            // Clearing first makes repeated Loaded events rebuild the list instead of appending
            // duplicates; types with Id "20050" or "20060" are skipped, and each item's Name holds
            // its type Id.
            comboBox.Items.Clear();
            foreach (var type in ViewModel.ReceiptTypes )
            {
                if (type.Id == "20050" || type.Id == "20060") continue;
                ComboBoxItem val = new ComboBoxItem
                {
                    Content = type.Description,
                    Name = $@"{type.Id}"
                };
                if (comboBox.Items != null)
                {
                    string name = val.Name;
                    // With a private car, the item named "20010" is still listed but disabled, so
                    // it cannot be chosen.
                    if (ViewModel.UserHasPrivateCar && !string.IsNullOrWhiteSpace(name) && name.Equals("20010"))
                    {
                        val.IsEnabled = false;
                    }
                    comboBox.Items.Add(val);
                }
            }
            SetSelectedIndexes(comboBox);
        }

        private void SetSelectedIndexes(ComboBox comboBox)
        {
            foreach (ReceiptWrapper receipt in ViewModel.Receipts)
            {
                // Once the combo box has a selection the loop does nothing; until then each
                // receipt with a ReceiptType has its ReceiptIndex reassigned with its current
                // value.
                if (comboBox.SelectedIndex != -1) continue;
                if (receipt.Receipt.ReceiptType != null) receipt.ReceiptIndex = receipt.ReceiptIndex;
            }
        }

        private void ComboBoxReceiptType_OnLoaded(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Read-only reports hide the receipt-type selector instead of filling it.
            if (ViewModel.IsEditable)
            {
                InitCombobox(comboBox);
            }
            else
            {
                comboBox.Visibility = Visibility.Collapsed;
            }
        }

        private async void OnTimeChanged(MisaNor.Core.TimePicker.Events.TimePickerEventArgs args)
        {
            // The time check runs before the catering costs are recalculated; as an async void
            // handler, the page does not wait for the recalculation.
            MarkViewModelAsModified();
            ViewModel.CheckTimes();
            await ViewModel.CalcAndSetCateringCosts();
        }

        private void ViewModelOnSalesManagerModeDeactivated(object sender, EventArgs e)
        {
            // The frame's back stack and both report page types go to BackstackHelper.RemoveViews
            // when sales manager mode is deactivated.
            IList<PageStackEntry> backStack = base.Frame.BackStack;

            List<Type> viewType = new List<Type>();
            viewType.Add(typeof(TravelReportDetailView));
            viewType.Add(typeof(TravelReportSingleReportsView));

            BackstackHelper.RemoveViews(backStack, viewType);
        }
    }
}

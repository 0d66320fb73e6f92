/*
 * Shows a customer contact report and keeps a two-entry report-type combo box in step with the
 * report's CustomerContactReportType. The entries are built in code once the details hub loads.
 * The selection is set from the report at that point and again on each FireCurrentReportSet from
 * the view model, and each user selection writes the matching enum value back. The view model
 * events are subscribed on navigating to the page and removed on navigating away.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Common.Debugging;
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using Prinonor.Common.MvvmCross.UWP.Controls;

namespace MisaNor.UWP.Views.Reports
{
    public sealed partial class NewCustomerContactReportView : BasePage
    {
		/// <summary>
		/// Entry texts; the selection handler maps a chosen entry back to its enum value by
		/// comparing against these strings.
		/// </summary>
		private const string VisitWithoutOrder = "Besuch ohne Auftrag";
		private const string VisitCustomerNotFound = "Besuch, nicht angetroffen";

        public new NewCustomerContactReportViewModel ViewModel
        {
            get => (NewCustomerContactReportViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public NewCustomerContactReportView()
        {
            this.ShowsSimpleSavingDialog = true;
            this.InitializeComponent();
        }

        /// <summary>
        /// Finds the combo box inside the hub by name and does nothing if it is absent. Clearing
        /// first stops a repeated Loaded from doubling the entries. The add order puts
        /// VisitWithoutOrder at index 0 and VisitCustomerNotFound at index 1, which
        /// SetComboBoxSelectedToState relies on.
        /// </summary>
        void InitComboBox()
        {
            if(ControlHelper.FindChildControl<ComboBox>(ReportDetailsHub, "ComboBoxReportType") is ComboBox comboBox)
            {
                var itemOne = new ComboBoxItem{ Content=VisitWithoutOrder};
                var itemTwo = new ComboBoxItem{ Content=VisitCustomerNotFound};
                comboBox.Items?.Clear();
                comboBox.Items?.Add(itemOne);
                comboBox.Items?.Add(itemTwo);
                SetComboBoxSelectedToState();
            }
        }

        /// <summary>
        /// Skipped while ShowOrderInformation is true. Index 1 is chosen only for a
        /// CustomerNotFound report; any other type, or a null report, gives index 0. Exceptions
        /// from setting the index are logged, not rethrown.
        /// </summary>
        private void SetComboBoxSelectedToState()
        {
            if (ViewModel.ShowOrderInformation)
                return;
            if (ControlHelper.FindChildControl<ComboBox>(ReportDetailsHub, "ComboBoxReportType") is ComboBox comboBox)
            {
                try
                {
                    if(ViewModel.CurrentReport != null && ViewModel.CurrentReport.CustomerContactReportType == CustomerContactReportType.CustomerNotFound)
                    {
						comboBox.SelectedIndex = 1;
                    }
                    else
                    {
						comboBox.SelectedIndex = 0;
					}
                }
                catch (Exception ex)
                {
					Prinonor.Common.Debugging.Logger.Log(ex.ToString(), Severity.Error);
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            MisaNor.UWP.Application.BackstackHelper.RemoveLastViewOfType(Frame.BackStack, typeof(Orders.RecordOrderView), true);
            ViewModel.FireCurrentReportSet += FireCurrentReportSet;
            ViewModel.ShowChooseCustomerDialog += ViewModelOnShowChooseCustomerDialog;
        }

        /// <summary>
        /// Loading is switched off once the chooser closes, and a null result closes the whole
        /// view.
        /// </summary>
        async void ViewModelOnShowChooseCustomerDialog(object sender, EventArgs eventArgs)
        {
            var dialog = new ChooseCustomerDialog(ViewModel.CustomerChoosenCommand);
            var customer = await dialog.ShowAsync();
            ViewModel.IsLoading = false;
            if (customer == null)
            {
                ViewModel.CloseView();
            }
        }

        private void UIElement_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            ViewModel.DataHasChanged = true;
        }

        private void ReportDetailsHub_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitComboBox();
        }

        private void FireCurrentReportSet(object sender, EventArgs eventArgs)
        {
            SetComboBoxSelectedToState();
        }

        /// <summary>
        /// Maps by entry text, not by index. A null selection, null content or text matching
        /// neither constant leaves the report type unchanged, though DataHasChanged is still set.
        /// </summary>
        private void ComboBoxReportType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.DataHasChanged = true;
            var comboBox = (ComboBox)sender;
            var id = comboBox.SelectedIndex;
            ComboBoxItem selectedItem =
                    (ComboBoxItem)comboBox.SelectedValue;

            if (selectedItem != null)
            {
                var value = selectedItem.Content;
                if(value != null && value.Equals(VisitWithoutOrder))
                {
                    if (ViewModel.CurrentReport != null)
                        ViewModel.CurrentReport.CustomerContactReportType = CustomerContactReportType.VisitWithoutOrder;
                }
                else if(value != null && value.Equals(VisitCustomerNotFound))
                {
					if (ViewModel.CurrentReport != null)
						ViewModel.CurrentReport.CustomerContactReportType = CustomerContactReportType.CustomerNotFound;
				}
            }
        }

        /// <summary>
        /// Unsubscribing before the base navigation step stops later view model events from
        /// reaching this page.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (ViewModel.FireCurrentReportSet != null)
                ViewModel.FireCurrentReportSet -= FireCurrentReportSet;
            ViewModel.ShowChooseCustomerDialog -= ViewModelOnShowChooseCustomerDialog;
            base.OnNavigatedFrom(e);
        }
    }
}

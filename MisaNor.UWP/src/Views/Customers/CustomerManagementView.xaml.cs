/*
 * Code-behind for the customer list page, wiring list gestures, a filter dialog and a CSV export
 * to the view model. A hold or right-tap on a row stores that row's customer in _holdingCustomer
 * and opens a flyout whose entries, built once in the constructor, act on that stored customer and
 * then clear it. A plain item click opens the customer detail instead. The export builds CSV text
 * through the view model and places it on the clipboard as text, showing the mandatory loading
 * state while it runs.
 */
using System;
using System.Collections.Generic;
using Prinonor.Common.Debugging;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Wrapper.Customers;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class CustomerManagementView : BasePage
    {
        /// <summary>
        /// Built once in the constructor and reused for every hold or right-tap, so its entries
        /// always read the current _holdingCustomer.
        /// </summary>
        private readonly ListViewFlyout<Grid> _flyout;
        /// <summary>
        /// Set by ShowFlyout just before the flyout opens and reset to null by each flyout action
        /// after it runs.
        /// </summary>
        private CustomerManagementWrapper _holdingCustomer;

        public new CustomerManagementViewModel ViewModel
        {
            get => (CustomerManagementViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public CustomerManagementView()
        {
            InitializeComponent();

            var actions = new Dictionary<string, Action>
            {
                { "Kundenkonditionen", () =>
                    {
                        // Only this action checks for a missing row; the field is still cleared
                        // either way.
                        if (_holdingCustomer != null)
                            ViewModel.OnCustomerConditionsViewClickCommand.Execute(_holdingCustomer.Customer);

                        _holdingCustomer = null;
                    }
                },
                { "Neuer Auftrag",() =>
                {
                   CreateNewOrder(_holdingCustomer);
                   _holdingCustomer = null;
                }
                },
                { "Kunde bearbeiten", () =>
                    {
                        ViewModel.OnUpdateCustomerViewClickCommand.Execute(_holdingCustomer);
                        _holdingCustomer = null;
                    }
                }
            };
            // The dictionary keys are the entry labels and the values are the actions run when an
            // entry is chosen.
            _flyout = new ListViewFlyout<Grid>(actions);
        }

        private void CustomerListView_ItemHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void ListViewBase_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ViewModel.OnCustomerDetailViewClickCommand.Execute(e.ClickedItem as CustomerManagementWrapper);
        }

        private void CreateNewOrder(CustomerManagementWrapper data)
        {
            ViewModel.DoShowNewOrder(data);
        }

        private void ShowFlyout(object sender, object element)
        {
            // The row's bound wrapper comes from the sender Grid's DataContext; any other sender
            // leaves the field unchanged.
            if (sender is Grid senderControl)
                _holdingCustomer = senderControl.DataContext as CustomerManagementWrapper;

            _flyout.ShowFlyout(sender, element);
        }

        private void CustomerListView_ItemRightClicked(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private async void Filter_OnClick(object sender, EventArgs e)
        {
            var dialog = new CustomerManagementFilterDialog(ViewModel.Filters) { DataContext = ViewModel };
            
            // The highlight is updated only after the dialog has closed, so it reflects the filter
            // state the user left.
            await dialog.ShowAsync();

            FilterButton.IsBackgroundColorSet = ViewModel.FiltersVisible;
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            // Other navigation modes keep the page cache; only leaving through Back resets it.
            if (e.NavigationMode == NavigationMode.Back)
            {
                ResetPageCache();
            }
        }

        private void ExcelExportClicked(object sender, EventArgs args)
        {
            // Both the success path and the catch path fall through to the line that clears this
            // flag.
            ViewModel.IsMandatoryLoading = true;

            try
            {
                var csv = ViewModel.GetExcelExport();
                var dataPackage = new DataPackage();

                dataPackage.SetText(csv);
                Clipboard.SetContent(dataPackage);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                ViewModel.ShowErrorMessage("Fehler",
                    "Der Export ist fehlgeschlagen. Bitte versuchen Sie es später erneut.");
            }

            ViewModel.IsMandatoryLoading = false;
        }
    }
}

/*
 * Code-behind for a travel-report tour page showing an address list beside a map control. Clicking
 * a customer item toggles it as the view model's SelectedCustomer, and a newly selected item is
 * scrolled into view. A collapse toggle, also run once when the footer loads, flips ShowCollapsed
 * and swaps the address list between compact and detailed styles and templates taken from
 * application resources.
 */
using System;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Tours;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Tours
{
    public sealed partial class TravelReportTourView : BasePage
    {
        public new TravelReportTourViewModel ViewModel
        {
            // Typed view of the base view model; reading it throws InvalidCastException if the
            // base holds another type.
            get => (TravelReportTourViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public TravelReportTourView()
        {
            this.InitializeComponent();
        }

        private void ViewModelOnStartRouteCalculation(object sender, EventArgs eventArgs)
        {
            MapControl.InitData();
        }

        private void ViewModelOnStopRouteCalculation(object sender, EventArgs eventArgs)
        {
           MapControl.StopCalculation();
        }

        /// <summary>
        /// Returns early for a non-ListView sender or for a selection that is not a
        /// CustomerTourWrapper, such as no selection.
        /// </summary>
        private void CustomerListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ListView listView))
            {
                return;
            }

            if (!(listView.SelectedItem is CustomerTourWrapper customerTourWrapper))
            {
                return;
            }

            listView.ScrollIntoView(customerTourWrapper);
        }
        /// <summary>
        /// Clicking the already selected customer clears SelectedCustomer and any other wrapper
        /// becomes selected; unlike the tour page, the list's selection mode is left unchanged
        /// here.
        /// </summary>
        private void CustomerListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            if (!(e.ClickedItem is CustomerTourWrapper customerTourWrapper))
            {
                return;
            }

            // Toggle informationen
            ViewModel.SelectedCustomer = ViewModel.SelectedCustomer == customerTourWrapper? null : customerTourWrapper;
        }

        private void CollapseButton_OnClick(object sender, EventArgs e)
        {
            InitializeButtons();
        }

        private void Footer_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeButtons();
        }


        private void InitializeButtons()
        {
            // Toggling comes before styling, so the footer's Loaded call inverts the starting
            // value once and every click inverts it again.
            ViewModel.ShowCollapsed = !ViewModel.ShowCollapsed;

            if (!ViewModel.ShowCollapsed)
            {
                CollapseButton.SymbolName = Symbol.HideBcc;
                CollapseButton.Text = "Ansicht komprimieren";
                CollapseButton.Margin = new Thickness(5, 0, 0, 0);
                this.AddressListView.ItemContainerStyle = GetTemplate("TourListItemHigh") as Style;
                this.AddressListView.ItemTemplate = GetTemplate("TourViewDataTemplateDetail") as DataTemplate;
            }
            else
            {
                CollapseButton.SymbolName = Symbol.ShowBcc;
                CollapseButton.Text = "Ansicht detaillierter";
                CollapseButton.Margin = new Thickness(12, 0, 0, 0);
                this.AddressListView.ItemContainerStyle = GetTemplate("TourListItemSmall") as Style;
                this.AddressListView.ItemTemplate = GetTemplate("TourViewDataTemplateCollapsed") as DataTemplate;
            }
        }
        private object GetTemplate(string xKey)
        {
            // Missing keys leave template null, which the callers' as casts pass on as null styles
            // or templates.
            object template = null;
            var temp =
                Windows.UI.Xaml.Application.Current.Resources.TryGetValue(xKey, out template);

            return template;
        }
    }
}

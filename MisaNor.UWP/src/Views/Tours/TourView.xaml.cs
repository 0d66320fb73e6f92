/*
 * Code-behind for a tour page that links its view model to a map control and a customer list.
 * While the page is shown, start and stop events from the view model drive route calculation on
 * MapControl. Clicking a customer toggles it as the view model's SelectedCustomer, and the list
 * scrolls to whatever becomes selected. A collapse toggle, also run once when the footer loads,
 * flips ShowCollapsed and swaps the list's style and template between compact and detailed
 * application resources.
 */
using System;
using System.Linq;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Tours;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Tours
{
    public sealed partial class TourView : BasePage
    {
        /// <summary>
        /// Hides the base property with a typed view; the getter casts, so a base view model of
        /// another type throws InvalidCastException on read.
        /// </summary>
        public new TourViewModel ViewModel
        {
            get => (TourViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Handle Events
            ViewModel.StartRouteCalculation  += ViewModelOnStartRouteCalculation;
            ViewModel.StopRouteCalculation += ViewModelOnStopRouteCalculation;
        }

        /// <summary>
        /// Removes the handlers added on arrival; without this pairing each return to the page
        /// would add another subscription, and one view model event would then call InitData or
        /// StopCalculation several times.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Unsubscribe from Events
            ViewModel.StartRouteCalculation  -= ViewModelOnStartRouteCalculation;
            ViewModel.StopRouteCalculation -= ViewModelOnStopRouteCalculation;

            base.OnNavigatedFrom(e);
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
        /// Ignores senders that are not a ListView and selections that are not a
        /// CustomerTourWrapper, including no selection at all.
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

        private void CustomerListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            if (!(e.ClickedItem is CustomerTourWrapper customerTourWrapper))
            {
                return;
            }

            // Toggle informationen
            var selectedCustomer = ViewModel.SelectedCustomer == customerTourWrapper? null : customerTourWrapper;

            (sender as ListView).SelectionMode = selectedCustomer == null ? ListViewSelectionMode.None : ListViewSelectionMode.Single;

            // Example: clicking customer A while A is selected yields null and sets selection mode
            // to None; clicking B instead yields B with Single selection.
            ViewModel.SelectedCustomer = selectedCustomer;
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
            // Flips first and then styles for the new state, so the footer's Loaded call inverts
            // the view model's starting value once and each button click inverts it again.
            ViewModel.ShowCollapsed = !ViewModel.ShowCollapsed;

            if (!ViewModel.ShowCollapsed)
            {
                CollapseButton.SymbolName = Symbol.HideBcc;
                CollapseButton.Text = "Ansicht komprimieren";
                CollapseButton.Margin = new Thickness(5, 0, 0, 0);
                this.CustomerListView.ItemContainerStyle = GetTemplate("TourListItemHigh") as Style;
                this.CustomerListView.ItemTemplate = GetTemplate("TourViewDataTemplateDetail") as DataTemplate;
            }
            else
            {
                CollapseButton.SymbolName = Symbol.ShowBcc;
                CollapseButton.Text = "Ansicht detaillierter";
                CollapseButton.Margin = new Thickness(12, 0, 0, 0);
                this.CustomerListView.ItemContainerStyle = GetTemplate("TourListItemSmall") as Style;
                this.CustomerListView.ItemTemplate = GetTemplate("TourViewDataTemplateCollapsed") as DataTemplate;
            }
        }
        private object GetTemplate(string xKey)
        {
            // TryGetValue leaves template null for a missing key, so callers then assign null
            // through their as casts.
            object template = null;
            var temp =
                Windows.UI.Xaml.Application.Current.Resources.TryGetValue(xKey, out template);

            return template;
        }
    }
}

/*
 * Code-behind for a UWP page that shows a customer tour as a list beside a map control, with a
 * button that switches the list between a compact and a detailed layout and tappable labels and
 * dots that filter customers by state. Handlers pass the view model's route-calculation start and
 * stop on to the map control, and toggle the selected customer on item clicks. List layout is
 * chosen by flipping the view model's ShowCollapsed flag and loading a matching item style and
 * template from application resources. Filter taps change the view model's FilterCustomerStates
 * and recolor the matching state dot.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Tours;
using System;
using System.Linq;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;

namespace MisaNor.UWP.Views.Tours
{
    public sealed partial class CustomerManagementTourView : BasePage
    {
        /// <summary>
        /// Hides the base property with a typed view; the getter's cast throws if the base holds a
        /// view model of another type.
        /// </summary>
        public new CustomerManagementTourViewModel ViewModel
        {
            get { return (CustomerManagementTourViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public CustomerManagementTourView()
        {
            this.InitializeComponent();
        }

        private void ViewModelOnStartRouteCalculation(object sender, EventArgs eventArgs)
        {
            // Map data is reloaded each time the view model signals that route calculation starts.
            MapControl.InitData();
        }

        private void ViewModelOnStopRouteCalculation(object sender, EventArgs eventArgs)
        {
            MapControl.StopCalculation();
        }

        private void CustomerListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ListView listView)) return;

            // Selections that are not tour customers, including a cleared selection, are ignored.
            if (!(listView.SelectedItem is CustomerTourWrapper customer)) return;

            // Keeps the selected customer on screen, also when the selection was set through the
            // view model rather than by a click.
            listView.ScrollIntoView(customer);
        }

        private void CustomerListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            if (!(e.ClickedItem is CustomerTourWrapper wrapper)) return;

            // Clicking the already selected customer clears the selection; clicking any other
            // customer selects it.
            ViewModel.SelectedCustomer = ViewModel.SelectedCustomer == wrapper ? null : wrapper;
        }

        private void CollapseButton_OnClick(object sender, EventArgs e)
        {
            InitializeButtons();
        }

        private void Footer_OnLoaded(object sender, RoutedEventArgs e)
        {
            // InitializeButtons toggles ShowCollapsed, so loading the footer flips the flag once
            // and the first layout shown is the opposite of the flag's starting value.
            InitializeButtons();
        }

        private void InitializeButtons()
        {
            // Flipped before branching, so each call alternates between the two layouts.
            ViewModel.ShowCollapsed = !ViewModel.ShowCollapsed;

            if (!ViewModel.ShowCollapsed)
            {
                // Detailed layout: the button offers the compact view, with a smaller left margin
                // than in compact mode.
                CollapseButton.SymbolName = Symbol.HideBcc;
                CollapseButton.Text = "Ansicht komprimieren";
                CollapseButton.Margin = new Thickness(5, 0, 0, 0);
                AddressListView.ItemContainerStyle = GetTemplate("TourListItemHigh") as Style;
                AddressListView.ItemTemplate = GetTemplate("TourViewDataTemplateDetail") as DataTemplate;
            }
            else
            {
                CollapseButton.SymbolName = Symbol.ShowBcc;
                CollapseButton.Text = "Ansicht detaillierter";
                CollapseButton.Margin = new Thickness(12, 0, 0, 0);
                AddressListView.ItemContainerStyle = GetTemplate("TourListItemSmall") as Style;
                AddressListView.ItemTemplate = GetTemplate("TourViewDataTemplateCollapsed") as DataTemplate;
            }
        }

        /// <summary>
        /// Returns null when the key is missing, and the callers' as casts then give null for a
        /// style or template.
        /// </summary>
        private object GetTemplate(string xKey)
        {
            object returnObject = null;

            // Looks up application-level resources only, not resources defined on this page.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(xKey, out returnObject);

            return returnObject;
        }

        private async void UIElement_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            // One handler serves both the state labels and the state dots; other senders are
            // ignored.
            if (!(sender is TextBlock) && !(sender is Ellipse)) return;

            var textBlock = sender as TextBlock;
            var ellipse = sender as Ellipse;
            // OriginalSource is compared with named elements found in the sender's namescope to
            // tell which state was tapped.
            var tapped = e.OriginalSource;

            // Filter
            if (textBlock != null)
            {
                if (textBlock.FindName("ACustomerTextBlock") == tapped)
                {
                    // The dot color is computed from FilterCustomerStates as it stands before
                    // FilterCustomersByState is called for the same state.
                    AdjustEllipse(ACustomerEllipse, Colors.Blue, CustomerState.A);
                    ViewModel.FilterCustomersByState(CustomerState.A);
                }
                else if (textBlock.FindName("BCustomerTextBlock") == tapped)
                {
                    AdjustEllipse(BCustomerEllipse, Colors.Green, CustomerState.B);
                    ViewModel.FilterCustomersByState(CustomerState.B);
                }
                else if (textBlock.FindName("BPlusCustomerTextBlock") == tapped)
                {
                    AdjustEllipse(BPlusCustomerEllipse, Colors.Orange, CustomerState.Bplus);
                    ViewModel.FilterCustomersByState(CustomerState.Bplus);
                }
                else if (textBlock.FindName("CCustomerTextBlock") == tapped)
                {
                    AdjustEllipse(CCustomerEllipse, Colors.Red, CustomerState.C);
                    ViewModel.FilterCustomersByState(CustomerState.C);
                }
                else if (textBlock.FindName("NoStateTextBlock") == tapped)
                {
                    AdjustEllipse(NoStateEllipse, Colors.White, CustomerState.Unkown);
                    ViewModel.FilterCustomersByState(CustomerState.Unkown);
                }
            }

            // Runs independently of the label block, but a sender is either a TextBlock or an
            // Ellipse, so at most one block acts.
            if (ellipse != null)
            {
                if (ellipse.FindName("ACustomerEllipse") == tapped)
                {
                    AdjustEllipse(ACustomerEllipse, Colors.Blue, CustomerState.A);
                    ViewModel.FilterCustomersByState(CustomerState.A);
                }
                else if (ellipse.FindName("BCustomerEllipse") == tapped)
                {
                    AdjustEllipse(BCustomerEllipse, Colors.Green, CustomerState.B);
                    ViewModel.FilterCustomersByState(CustomerState.B);
                }
                else if (ellipse.FindName("BPlusCustomerEllipse") == tapped)
                {
                    AdjustEllipse(BPlusCustomerEllipse, Colors.Orange, CustomerState.Bplus);
                    ViewModel.FilterCustomersByState(CustomerState.Bplus);
                }
                else if (ellipse.FindName("CCustomerEllipse") == tapped)
                {
                    AdjustEllipse(CCustomerEllipse, Colors.Red, CustomerState.C);
                    ViewModel.FilterCustomersByState(CustomerState.C);
                }
                else if (ellipse.FindName("NoStateEllipse") == tapped)
                {
                    AdjustEllipse(NoStateEllipse, Colors.White, CustomerState.Unkown);
                    ViewModel.FilterCustomersByState(CustomerState.Unkown);
                }
            }
        }

        private void AdjustEllipse(Ellipse ellipse, Color color, CustomerState state)
        {
            // With state A in FilterCustomerStates the dot becomes blue; without it, dark gray.
            ellipse.Fill = ViewModel.FilterCustomerStates.Contains(state) ? new SolidColorBrush(color) : new SolidColorBrush(Colors.DarkGray);
        }
    }
}

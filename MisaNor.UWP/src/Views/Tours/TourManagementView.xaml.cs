/*
 * Code-behind for the tour management page, relaying clicks, context menus and drag-and-drop
 * between the customer list, the tour list and TourManagementViewModel. It subscribes to the view
 * model's PropertyChanged when navigated to and unsubscribes when navigated away. The handler
 * scrolls either list to the selected item and opens or closes a CurrentTourDialog as
 * IsChooseTourVisible changes. Creating and editing a tour go through InputMessageDialog, which
 * passes the entered ID and description on to the view model. A held or right-tapped tour row is
 * remembered so the flyout's actions act on it later, and dragging a customer sets MovingCustomer
 * and DragModeActive until a drop handler clears them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Tours;
using MvvmCross.ViewModels;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Buttons;
using Windows.UI.Xaml.Input;
using System.ComponentModel;
using MisaNor.UWP.Controls.Dialog;
using MisaNor.UWP.Common.BasePages;
using Windows.UI.Popups;
using Windows.UI.Xaml.Navigation;
using System.Collections.Generic;
using Windows.ApplicationModel.DataTransfer;
using MvvmCross.IoC;
using MvvmCross.Binding.Bindings;

namespace MisaNor.UWP.Views.Tours
{
    public sealed partial class TourManagementView : BasePage
    {
        #region Member

        private CustomerTourTemplate _selectedCustomer;
        /// <summary>
        /// Tour row last held or right-tapped; EditTour(), DeleteTour() and ShowTourDetailView()
        /// read it when a flyout entry is chosen and do nothing while it is null.
        /// </summary>
        private TourWrapper _holdingTourWrapper;

        /// <summary>
        /// The open move-target dialog, kept so a later IsChooseTourVisible change can close it.
        /// </summary>
        private CurrentTourDialog _dlg;
        /// <summary>
        /// Last context menu built, kept so it can be closed when a customer drag starts.
        /// </summary>
        private ListViewFlyout<Grid> _tourFlyout;

        /// <summary>
        /// Hides the base property with a typed cast; a base view model of another type makes the
        /// getter throw InvalidCastException.
        /// </summary>
        public new TourManagementViewModel ViewModel
        {
            get => (TourManagementViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        #endregion

        #region Overrides

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (ViewModel != null)
            {
                // Removes the handler added in OnNavigatedTo; it only detaches if ViewModel is
                // still the same instance.
                ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }

            base.OnNavigatedFrom(e);
        }

        #endregion

        #region Events

        private async void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (!string.IsNullOrWhiteSpace(propertyChangedEventArgs.PropertyName))
            {
                // Lowercased so the comparisons below are case-insensitive, e.g. "IsLoading"
                // becomes "isloading".
                var propertyName = propertyChangedEventArgs.PropertyName.ToLower();

                // True only for the IsLoading change that ends loading, not the one that starts
                // it.
                var loadingStopped = propertyName.Equals("isloading") && !ViewModel.IsLoading;

                // Scrolls the customer list when selection, customer or loading end changes; with
                // SelectedCustomer null these names match no branch below.
                if (ViewModel.SelectedCustomer != null && (propertyName.Equals("selectedcustomer") || propertyName.Equals("customer") || loadingStopped))
                {
                    CustomerListView.ScrollIntoView(ViewModel.SelectedCustomer, ScrollIntoViewAlignment.Leading);
                }
                else if (propertyName.Equals("ischoosetourvisible"))
                {
                    if (ViewModel.IsChooseTourVisible)
                    {
                        // An earlier dialog still open is closed first so only one is shown at a
                        // time.
                        if (_dlg != null)
                        {
                            _dlg.Close(true);
                            _dlg = null;
                        }
                        _dlg = new CurrentTourDialog
                        {
                            Header = "In diese Tour verschieben",
                            Tours = ViewModel.MoveableTours,
                            CancelCommand = ViewModel.CancelMovingTourCommand,
                            ChooseTourCommand = ViewModel.MoveCustomerCommand
                        };
                        // Returns when the dialog closes by a choice, by cancel or through Close
                        // from this handler.
                        await _dlg.ShowAsync();
                        _dlg = null;
                    }
                    else
                    {
                        // The view model hiding the choice closes a dialog that is still open.
                        if (_dlg != null)
                        {
                            _dlg.Close(true);
                            _dlg = null;
                        }
                    }
                }

                else if (propertyName.Equals("selectedtour"))
                {
                    if(ViewModel.SelectedTour != null)
                    {
                        TourListView.ScrollIntoView(ViewModel.SelectedTour, ScrollIntoViewAlignment.Default);
                    }
                   
                }
            }
        }

        private async void NewTourBtn_Clicked(object sender, EventArgs e)
        {
            // The tour ID is limited to 6 characters and both fields must be filled.
            var dlg = new InputMessageDialog("Neue Tour", "Tour-ID:", "", "Tour-Bezeichnung:", "")
            {
                MaxLengthFirstContent = 6,
                FirstBoxIsMandatory = true,
                SecondBoxIsMandatory = true
            };

            var result = await dlg.ShowAsync();

            // A false result means the dialog was cancelled, so no tour is created.
            if (result)
            {
                var firstContent = dlg.FirstContent;
                var secondContent = dlg.SecondContent;
                ViewModel.CreateNewTour(firstContent, secondContent, false);
            }
        }

        /// <summary>
        /// Parameterless async void overload so it fits the Action the flyout needs.
        /// </summary>
        private async void EditTour()
        {
            if (_holdingTourWrapper != null)
                await EditTour(_holdingTourWrapper);
        }

        private void DeleteTour()
        {
            if (_holdingTourWrapper == null) return;
            ViewModel.TourDeleteClicked(_holdingTourWrapper);
        }

        private void ShowTourDetailView()
        {
            if (_holdingTourWrapper == null) return;
            ViewModel.TourDetailClicked(_holdingTourWrapper);
        }

        private void TourList_BtnDetailClicked(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var item = btn.DataContext as TourWrapper;
            if (item == null) return;
            ViewModel.TourDetailClicked(item);
        }

        private void CustomerListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Clicks are ignored entirely unless the current tour is editable.
            if (!ViewModel.TourIsEditable) return;

            if (e.ClickedItem is CustomerTourWrapper customer)
            {
                // A customer row toggles its check mark before the view model is told; a header
                // row instead toggles its open state and the view model refilters.
                customer.IsChecked = !customer.IsChecked;
                ViewModel.CustomerClicked(customer);
            }
            else if (e.ClickedItem is CustomerTourHeader header)
            {
                header.IsOpen = !header.IsOpen;
                ViewModel.FilterVisibility();
            }
        }

        private void UIElement_OnDrop(object sender, DragEventArgs e)
        {
            if (TourListView.Items == null)
                return;

            // Get drop offset
            var dropOffset = e.GetPosition(TourListView.ItemsPanelRoot);
            // Get height of a ListViewItem
            // ContainerFromIndex(0) returns null when the first row is not realized, so another
            // realized row gives the height; an empty list has none and the drop ends here.
            var container = (ListViewItem)TourListView.ContainerFromIndex(0)
                ?? TourListView.ItemsPanelRoot?.Children.OfType<ListViewItem>().FirstOrDefault();
            // With no realized row the height is unknown, so the drag state is cleared without
            // adding the customer.
            if (container == null)
            {
                ViewModel.MovingCustomer = null;
                ViewModel.DragModeActive = false;
                return;
            }
            // Row height includes vertical margins, e.g. 48 plus 1 top and 1 bottom gives 50.
            var itemHeight = container.ActualHeight + container.Margin.Top + container.Margin.Bottom;
            // Calculate drop index
            var index = Math.Min(TourListView.Items.Count - 1, (int)(dropOffset.Y / itemHeight));
            index = Math.Min(TourListView.Items.Count, index);

            // The reset follows this call, so MovingCustomer still holds the dragged customer
            // while AddCustomerToTour runs.
            ViewModel.AddCustomerToTour(index);

            ViewModel.MovingCustomer = null;
            ViewModel.DragModeActive = false;
        }

        private void CustomerListView_OnDragItemsStarting(object sender, DragItemsStartingEventArgs e)
        {
            // An open tour context menu is closed so it does not stay up during the drag.
            if (_tourFlyout != null && _tourFlyout.IsShowing)
                _tourFlyout.CloseFlyout();

            if (e.Items == null || e.Items.Count == 0) return;

            // Only the first dragged item is used; an item that is not a CustomerTourTemplate
            // makes the cast throw.
            var item = e.Items[0];
            ViewModel.MovingCustomer = (CustomerTourTemplate)item;
            ViewModel.DragModeActive = true;
            // Indicate that the items can only be moved
            e.Data.RequestedOperation = DataPackageOperation.Move;
        }

        private void CustomerListView_OnDrop(object sender, DragEventArgs e)
        {
            // Dropping back onto the customer list cancels the move without changing any tour.
            ViewModel.MovingCustomer = null;
            ViewModel.DragModeActive = false;
        }

        private void TourList_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void TourList_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            // Marking the event handled stops it bubbling to parent elements.
            e.Handled = true;

            ShowFlyout(sender, e.OriginalSource);
        }

        private void ShowFlyout(object sender, object element)
        {
            // A sender that is not a Grid keeps the previously held tour.
            if (sender is Grid item)
                _holdingTourWrapper = item.DataContext as TourWrapper;

            if (_holdingTourWrapper == null) return;

            // Edit and delete get null actions for tours that are not editable; details are always
            // offered.
            var editCmd = _holdingTourWrapper.IsEditable ? new Action(EditTour) : null;
            var deleteCmd = _holdingTourWrapper.IsEditable ? new Action(DeleteTour) : null;

            var d = new Dictionary<string, Action>
            {
                {"Bearbeiten", editCmd},
                {"Löschen", deleteCmd},
                {"Tourdetails", ShowTourDetailView},
            };

            // A new flyout is built on each hold or right-tap, replacing the kept reference.
            _tourFlyout = new ListViewFlyout<Grid>(d);

            _tourFlyout.ShowFlyout(sender, element);
        }

        private async void TourList_BtnEditClicked(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            // A button whose DataContext is not a TourWrapper passes null, which EditTour ignores.
            await EditTour(btn.DataContext as TourWrapper);
        }

        private async Task EditTour(TourWrapper tour)
        {
            if (tour == null) return;

            // Prefilled with the tour's current ID and description; unlike the new-tour dialog, no
            // maximum ID length is set.
            var dlg = new InputMessageDialog("Tour bearbeiten", "Tour-ID:", tour.Tour.TourIdentifier,
                "Tour-Bezeichnung:", tour.Tour.Description)
            {FirstBoxIsMandatory = true, SecondBoxIsMandatory = true };

            var result = await dlg.ShowAsync();

            if (result)
            {
                var firstContent = dlg.FirstContent;
                var secondContent = dlg.SecondContent;
                // Only a confirmed dialog renames the tour; cancelling leaves it unchanged.
                ViewModel.TourRename(tour, firstContent, secondContent);
            }
        }

        private void TourList_BtnRemoveClicked(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var item = btn.DataContext as TourWrapper;
            if (item == null) return;
            ViewModel.TourDeleteClicked(item);
        }

        private void CustomerListView_OnDragItemsCompleted(ListViewBase sender, DragItemsCompletedEventArgs args)
        {
            // Only DragModeActive is reset here; MovingCustomer is left to the drop handlers.
            ViewModel.DragModeActive = false;
        }

        private void TourListView_OnDragEnter(object sender, DragEventArgs e)
        {
            // Accepting Move matches the RequestedOperation set at drag start, so the tour list
            // takes the drop.
            e.AcceptedOperation = DataPackageOperation.Move;
        }

        #endregion
    }
}

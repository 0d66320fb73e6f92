/*
 * Code-behind for a page listing contact persons, which hands user actions to
 * ContactPersonsViewModel. Tapping an item opens that person's detail view by id. Holding or
 * right-tapping an item opens a context flyout whose single entry deletes the person. The pressed
 * person is stored in _holdingPerson by ShowFlyout and read later by DeletePerson when the menu
 * entry runs. The custom button removes detail and update pages from the frame's back stack.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using Prinonor.Common.MvvmCross.UWP.Controls;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using BackstackHelper = MisaNor.UWP.Application.BackstackHelper;

namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class ContactPersonsView : BasePage
    {
        /// <summary>
        /// Hides the base property with a typed view; the cast throws InvalidCastException if the
        /// base holds another view model type.
        /// </summary>
        public new ContactPersonsViewModel ViewModel
        {
            get => (ContactPersonsViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public ContactPersonsView()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Invoked from the flyout menu, so it acts on whichever person ShowFlyout stored last; it
        /// does nothing if none was stored.
        /// </summary>
        private void DeletePerson()
        {
            if (_holdingPerson == null) return;
            ViewModel.RemoveContactPerson(_holdingPerson);
        }
        
        /// <summary>
        /// State shared between ShowFlyout and DeletePerson; it is overwritten each time a flyout
        /// opens and is not cleared after deletion.
        /// </summary>
        private ContactPerson _holdingPerson;

        private void Content_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            ContactPerson person = ((FrameworkElement)sender).DataContext as ContactPerson;
            if (person == null) return;
            // The id is passed as a string, e.g. Id 42 becomes "42".
            ViewModel.ShowContactPersonDetailView($"{person.Id}");
        }

        private void Content_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }
        
        private void Content_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void ShowFlyout(object sender, object element)
        {
            // No context menu opens while the view model is marked as pending.
            if (ViewModel.MarkedAsPending) return;

            // The flyout is typed for Grid, so senders that are not a Grid, or whose DataContext
            // is not a ContactPerson, are ignored.
            Grid grid = sender as Grid;
            if (grid == null) return;
            _holdingPerson = grid.DataContext as ContactPerson;
            if (_holdingPerson == null) return;

            // The cast gives the conditional operator a common type; a non-editable view model
            // passes a null action for the delete entry.
            Action deletePersonAction = ViewModel.IsEditable ? DeletePerson : (Action)null;

            Dictionary<string, Action> menuActions = new Dictionary<string, Action>
            {
                {  "Löschen", deletePersonAction},
            };
            ListViewFlyout<Grid> flyout = new ListViewFlyout<Grid>(menuActions);
            flyout.ShowFlyout(sender, element);   
        }
        
        private void CustomButton_OnClick(object sender, EventArgs e)
        {
            var backStack = Frame.BackStack;
            // Drops detail and update pages so back navigation from here skips them.
            BackstackHelper.RemoveViews(backStack, new List<Type>
            {
                typeof(ContactPersonDetailView),
                typeof(UpdateContactPersonView),
            });
        }
    }
}

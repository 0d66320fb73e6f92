/*
 * Code-behind for a page that lists interested persons and keeps the list's scroll position across
 * opening a person. A tap on a row asks the view model to show that person and passes the list's
 * current vertical offset. The view model later raises ScrollToOffset with an offset, and the page
 * scrolls the list back to it. Holding or right-tapping a row records the person and opens a
 * flyout. The event subscription lasts only while the page is navigated to.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Wrapper.Customers;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using Prinonor.Common.MvvmCross.UWP.Controls;
using WinRTXamlToolkit.Controls.Extensions;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class InterestedPersonsManagementView : BasePage
    {
        /// <summary>
        /// Built once with an empty action dictionary and reused for every row that is held or
        /// right-tapped.
        /// </summary>
        private readonly ListViewFlyout<Grid> _flyout;
        /// <summary>
        /// The person of the row last tapped, held or right-tapped, overwritten by each of those
        /// handlers.
        /// </summary>
        private Core.Models.Customers.InterestedPerson _holdingPerson;

        public new InterestedPersonsManagementViewModel ViewModel
        {
            get => (InterestedPersonsManagementViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public InterestedPersonsManagementView()
        {
            InitializeComponent();

            var actions = new Dictionary<string, Action>();

            _flyout = new ListViewFlyout<Grid>(actions);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Subscribing here and unsubscribing in OnNavigatedFrom keeps one handler attached per
            // visit and stops scroll requests reaching a page that has been left.
            ViewModel.ScrollToOffset += ScrollToOffset;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.ScrollToOffset -= ScrollToOffset;
            base.OnNavigatedFrom(e);
        }

        private async void ScrollToOffset(object sender, EventArgs eventArgs)
        {
            // The offset arrives as the sender, so the cast throws if anything other than a boxed
            // double is sent.
            var offset = (double) sender;

            // The short wait gives the list time to appear before it is searched for and scrolled.
            await Task.Delay(100);

            var listView = ControlHelper.FindChildControl<ListView>(MainGrid, "PersonList") as ListView;

            // Nothing happens if the list is not found; the null arguments leave horizontal offset
            // and zoom unchanged.
            listView?.GetScrollViewer().ChangeView(null, offset, null);
        }

        private void Element_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void Element_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void ShowFlyout(object sender, object element)
        {
            // Only rows whose Grid is bound to an InterestedPersonWrapper get a flyout; other
            // senders are ignored.
            if (!(sender is Grid grid) || !(grid.DataContext is InterestedPersonWrapper personWrapper))
                return;

            _holdingPerson = personWrapper.Person;

            _flyout.ShowFlyout(sender, element);
        }

        private void Element_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            if (!(sender is Grid grid) || !(grid.DataContext is InterestedPersonWrapper personWrapper))
                return;

            _holdingPerson = personWrapper.Person;

            // A person without an Id is not opened.
            if (_holdingPerson?.Id == null)
                return;

            // The current offset travels with the request so it can come back through
            // ScrollToOffset; if the list is not found, 0 is sent instead.
            if (ControlHelper.FindChildControl<ListView>(MainGrid, "PersonList") is ListView listView)
                ViewModel.ShowInterestedPerson(_holdingPerson.Id, listView.GetScrollViewer().VerticalOffset);
            else
                ViewModel.ShowInterestedPerson(_holdingPerson.Id, 0d);
        }
    }
}

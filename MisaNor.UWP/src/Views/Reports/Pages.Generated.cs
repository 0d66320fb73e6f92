/*
 * Code-behind for a page that lists single reports and works through its view model. A tap opens
 * the tapped report, while holding or right-tapping opens a flyout with a details command and,
 * when the view model is editable, a delete command that first asks for confirmation. The report
 * chosen for the flyout is kept in a field that those commands read later. While the page is
 * shown, it listens for the view model's sales-manager-mode event, and that event or the save
 * button removes the report pages from the navigation back stack.
 */
namespace MisaNor.UWP.Views.Reports
{
    /// <summary>
    /// TravelReportDelayedSingleReportsView
    /// </summary>
    public sealed partial class TravelReportDelayedSingleReportsView : MisaNor.UWP.Common.BasePages.BasePage
    {
        /// <summary>
        /// Report picked when the flyout opened; the details and delete commands act on it, and a
        /// confirmed delete clears it.
        /// </summary>
        MisaNor.Core.Wrapper.Reports.SingleReportWrapper _holdingItem;
        /// <summary>
        /// Kept so a drag starting in the list can close a flyout that is still open.
        /// </summary>
        MisaNor.UWP.Controls.ListViewFlyout<Windows.UI.Xaml.Controls.Grid> _flyout;
        
        public MisaNor.Core.ViewModels.Reports.TravelReportDelayedSingleReportsViewModel ViewModel
        { get { return (MisaNor.Core.ViewModels.Reports.TravelReportDelayedSingleReportsViewModel)base.ViewModel; } set { base.ViewModel = value; } }
        
        public TravelReportDelayedSingleReportsView()
        {
            this.InitializeComponent();
            ShowsSimpleSavingDialog = true;
            ShowsSimpleLoadingDialog = true;
        }
        
        protected override void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Paired with the removal in OnNavigatedFrom, so the handler is attached only while
            // this page is the current one.
            ViewModel.SalesManagerModeDeactivated += this.ViewModelOnSalesManagerModeDeactivated;
        }
        
        protected override void OnNavigatedFrom(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            ViewModel.SalesManagerModeDeactivated -= this.ViewModelOnSalesManagerModeDeactivated;
            base.OnNavigatedFrom(e);
        }
        
        async System.Threading.Tasks.Task DeleteClicked()
        {
            Windows.UI.Popups.MessageDialog md = new Windows.UI.Popups.MessageDialog("Wirklich löschen", "Löschen");
            Windows.UI.Popups.UICommand yes = new Windows.UI.Popups.UICommand("Ja");
            // Only the confirm command has a handler; choosing cancel just closes the dialog and
            // leaves the report untouched.
            yes.Invoked += new Windows.UI.Popups.UICommandInvokedHandler(DeleteReport);
            md.Commands.Add(yes);
            Windows.UI.Popups.UICommand no = new Windows.UI.Popups.UICommand("Abbrechen");
            md.Commands.Add(no);
            await md.ShowAsync();
        }

        void DeleteReport(Windows.UI.Popups.IUICommand command)
        {
            ViewModel.DeleteReport(_holdingItem);
            // Cleared so the details command cannot act on a report that was just deleted.
            _holdingItem = null;
        }

        void ViewModelOnSalesManagerModeDeactivated(object sender, System.EventArgs eventArgs)
        {
            RemoveViews();
        }

        void RemoveViews()
        {
            // Every back-stack entry of these three page types, including this page's own type, is
            // handed to the helper for removal.
            var backStack = Frame.BackStack;
            var types = new System.Collections.Generic.List<System.Type>
            {
                typeof(TravelReportDetailView),
                typeof(TravelReportSingleReportsView),
                typeof(TravelReportDelayedSingleReportsView),
            };
            MisaNor.UWP.Application.BackstackHelper.RemoveViews(backStack, types);
        }

        void Element_OnTapped(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            var element = (Windows.UI.Xaml.FrameworkElement)sender;

            // The page's list items carry a SingleReportWrapper as their data context; any other
            // context reaches the view model as null.
            var dateWrapper = element.DataContext as MisaNor.Core.Wrapper.Reports.SingleReportWrapper;
            ViewModel.ShowReportViewModel(dateWrapper);
        }

        void Element_OnHolding(object sender, Windows.UI.Xaml.Input.HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        void Element_OnRightTapped(object sender, Windows.UI.Xaml.Input.RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        void ShowFlyout(object sender, object element)
        {
            Windows.UI.Xaml.Controls.Grid grid = sender as Windows.UI.Xaml.Controls.Grid;

            if (grid == null)
                return;

            // Set before the null check, so an item without a wrapper context also replaces the
            // previously held report with null.
            _holdingItem = grid.DataContext as MisaNor.Core.Wrapper.Reports.SingleReportWrapper;

            if (_holdingItem == null)
                return;
            
            var headerText = string.Empty;
            // The details header depends on the report's type; any other report type keeps the
            // empty initial header.
            if (_holdingItem.Report is MisaNor.Core.Models.Reports.CustomerContactReport)
            {
                headerText = "Kundendetails";
            }
            else if (_holdingItem.Report is MisaNor.Core.Models.Reports.InterestReport)
            {
                headerText = "Interessentendetails";
            }

            var commands = new System.Collections.Generic.Dictionary<string, System.Action>
            {
                {headerText, DetailClicked}
            };

            // The delete entry is offered only when the view model is editable.
            if (ViewModel.IsEditable)
            {
                commands.Add("Bericht löschen", async () => await DeleteClicked());
            }
                
            // A new flyout is built on each hold or right-tap, replacing the stored reference.
            _flyout = new MisaNor.UWP.Controls.ListViewFlyout<Windows.UI.Xaml.Controls.Grid>(commands);
            _flyout.ShowFlyout(sender, element);
        }
        
        void DetailClicked()
        {
            ViewModel.ShowDetailView(_holdingItem);
        }

        void ListViewBase_OnDragItemsStarting(object sender, Windows.UI.Xaml.Controls.DragItemsStartingEventArgs e)
        {
            Prinonor.Common.Debugging.Logger.Log("DRAG OVER");
            // Only an existing flyout that is currently showing is closed.
            if (_flyout != null && _flyout.IsShowing)
                _flyout.CloseFlyout();
        }

        void SaveButton_OnClick(object sender, System.EventArgs e)
        {
            // Saving clears the report pages from the back stack in the same way as leaving
            // sales-manager mode.
            RemoveViews();
        }
    }
}

/*
 * Shows the single reports of a travel report and lets the user act on them. A tap opens a report.
 * A hold or right-click opens a context menu with a details entry and, when the view model is
 * editable, a delete entry that must be confirmed. The item under the menu is stored in
 * _holdingItem, and the menu actions read it later. While the page is shown it listens to two view
 * model events, and either one makes it prune the frame's back stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Common.Debugging;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.MvvmCross.Plugins.Popup;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Reports
{
	public sealed partial class TravelReportSingleReportsView : BasePage
	{
		/// <summary>
		/// Hides the base property with a typed cast. The getter throws if the base view model is
		/// of another type.
		/// </summary>
		public new TravelReportSingleReportsViewModel ViewModel
		{
			get => (TravelReportSingleReportsViewModel) base.ViewModel;
			set => base.ViewModel = value;
		}
		/// <summary>
		/// Set by ShowFlyout, read by DetailClicked and DeleteReport, and cleared after a deletion.
		/// </summary>
		private SingleReportWrapper _holdingItem;
		private ListViewFlyout<Grid> _flyout;

		public TravelReportSingleReportsView()
		{
			this.InitializeComponent();

			ShowsSimpleSavingDialog = true;
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);
			// These handlers are removed again in OnNavigatedFrom, so the page stops reacting once
			// it is left.
			ViewModel.SalesManagerModeDeactivated += ViewModelOnSalesManagerModeDeactivated;
			ViewModel.ReportSaved += ViewModelOnReportSaved;
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			ViewModel.ReportSaved -= ViewModelOnReportSaved;
			ViewModel.SalesManagerModeDeactivated -= ViewModelOnSalesManagerModeDeactivated;
			base.OnNavigatedFrom(e);
		}
		private async Task DeleteClicked()
		{
			MessageDialog md = new MessageDialog("Wirklich löschen", "Löschen");

			UICommand okButton = new UICommand("Ja");
			// Only the "Ja" command has a handler. "Abbrechen" just closes the dialog and leaves
			// _holdingItem set.
			okButton.Invoked += DeleteReport;
			md.Commands.Add(okButton);

			UICommand abortButton = new UICommand("Abbrechen");
			md.Commands.Add(abortButton);

			await md.ShowAsync();
		}

		private void DeleteReport(IUICommand command)
		{
			ViewModel.DeleteReport(_holdingItem);
			_holdingItem = null;
		}

		private void ButtonFilter_OnClick(object sender, EventArgs e)
		{
			TravelReportSingleReportsFilterDialog dialog = new TravelReportSingleReportsFilterDialog(ViewModel.Filters);
			dialog.DataContext = ViewModel;
			// Not awaited, so the click handler returns while the dialog is still open.
			dialog.ShowAsync();
		}

		private void CustomButton_OnClick(object sender, EventArgs e)
		{
			var dialog = new ChooseNewSingleReportTypeView();
			dialog.DataContext = ViewModel;
			dialog.ShowAsync();
		}

		private void ViewModelOnReportSaved(object sender, EventArgs eventArgs)
		{
			RemoveViews();
		}

		private void ViewModelOnSalesManagerModeDeactivated(object sender, EventArgs eventArgs)
		{
			RemoveViews();
		}

		private void RemoveViews()
		{
			// Runs after a report is saved or sales manager mode ends. It hands the back stack and
			// both page types to BackstackHelper.
			var backstack = Frame.BackStack;
			var removes = new List<Type>()
			{
				typeof(TravelReportDetailView),
				typeof(TravelReportSingleReportsView)
			};

			BackstackHelper.RemoveViews(backstack, removes);

		}

		private void Element_OnTapped(object sender, TappedRoutedEventArgs e)
		{
			// If the element's DataContext is not a SingleReportWrapper, the null is passed on
			// unchanged.
			SingleReportWrapper wrapper = ((FrameworkElement) sender).DataContext as SingleReportWrapper;
			
			ViewModel.ShowReportViewModel(wrapper);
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
			Grid senderElement = sender as Grid;
			if (senderElement == null)
				return;

			_holdingItem = senderElement.DataContext as SingleReportWrapper;
			if (_holdingItem == null)
				return;

			// Stays empty for any other report type, so the menu then shows an entry with empty
			// text.
			string detailName = string.Empty;
			if (_holdingItem.Report is CustomerContactReport)
			{
				detailName = "Kundendetails";
			}
			else if (_holdingItem.Report is InterestReport)
			{
				detailName = "Interessentendetails";
			}

			var menu = new Dictionary<string, Action> {{detailName, DetailClicked}};

			if (ViewModel.IsEditable)
			{
				// The lambda lets the action-based menu start the async confirmation without
				// awaiting it.
				menu.Add("Bericht löschen", async () => await DeleteClicked());
			}

			_flyout = new ListViewFlyout<Grid>(menu);
			_flyout.ShowFlyout(sender, element);
		}

		private void DetailClicked()
		{
			ViewModel.ShowDetailView(_holdingItem);
		}

		private void ListViewBase_OnDragItemsStarting(object sender, DragItemsStartingEventArgs e)
		{
			Logger.Log("DRAG OVER");
			// Closes an open context menu when a drag begins, so it does not stay over the dragged
			// item.
			if (_flyout != null && _flyout.IsShowing)
				_flyout.CloseFlyout();

		}
	}
}

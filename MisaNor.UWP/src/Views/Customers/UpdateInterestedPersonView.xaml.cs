/*
 * Page for editing an interested person. On save, it hands the frame's back history and this
 * page's type plus the new interest report page type to BackstackHelper.RemoveViews. Any key press
 * in a text box marks the data as changed.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Views.Reports;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Customers
{
	public sealed partial class UpdateInterestedPersonView : BasePage
	{
		public new UpdateInterestedPersonViewModel ViewModel
		{
			get => (UpdateInterestedPersonViewModel) base.ViewModel;
			set => base.ViewModel = value;
		}

		public UpdateInterestedPersonView()
		{
			this.InitializeComponent();
		}

        private void ButtonSave_OnClick(object sender, EventArgs e)
        {
            // Frame.BackStack is the frame's editable back history. It is handed over directly, so
            // any change made to it affects where Back navigation leads.
            IList<PageStackEntry> backStackEntries = Frame.BackStack;
            List<Type> views = new List<Type> {typeof(UpdateInterestedPersonView), typeof(NewInterestReportView)};
            BackstackHelper.RemoveViews(backStackEntries, views);
        }

        private void TextBox_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Every key, including Tab or arrow keys, sets the flag. Nothing in this page resets
            // it.
            ViewModel.DataHasChanged = true;
        }
	}
}

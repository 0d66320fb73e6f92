/*
 * Lets the user attach an interested person to a new interest report through a chooser dialog. The
 * dialog is opened either by a button or by FireShowInterestedPersonsEvent from the view model,
 * which is subscribed once the page has loaded. Opening the dialog, typing and the new-person
 * button all mark the report data as changed.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Dialog;
using System;
using System.Collections.ObjectModel;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Linq;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using MisaNor.UWP.Application;

namespace MisaNor.UWP.Views.Reports
{
    public sealed partial class NewInterestReportView : BasePage
    {
        public new NewInterestReportViewModel ViewModel
        {
            get => (NewInterestReportViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public NewInterestReportView()
        {
            this.ShowsSimpleSavingDialog = true;
            this.InitializeComponent();            
        }

        /// <summary>
        /// Unsubscribes itself before showing the dialog, so each subscription made on Loaded opens
        /// the dialog only once.
        /// </summary>
        void ViewModelOnFireShowInterestedPersonsEvent(object sender, EventArgs eventArgs)
        {
            ViewModel.FireShowInterestedPersonsEvent -= ViewModelOnFireShowInterestedPersonsEvent;
            ShowDialog();
        }

        private void NewInterestReportView_OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.FireShowInterestedPersonsEvent += ViewModelOnFireShowInterestedPersonsEvent;
        }

        private void ButtonChooseInterestedPerson_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDialog();
        }

        /// <summary>
        /// Passes the dialog a new collection copied from InterestedPersonsForUser, plus the choose
        /// and create commands. ShowAsync is not awaited, so this method returns while the dialog
        /// is still open.
        /// </summary>
        private void ShowDialog()
        {
            MarkDataAsChanged();
            var dialog = new ChooseInterestedPersonDialog(
                new ObservableCollection<InterestedPerson>(ViewModel.InterestedPersonsForUser),
                ViewModel.ChooseInterestedPersonCommand, ViewModel.CreateNewInterestedPersonCommand);
            dialog.ShowAsync();
        }

        /// <summary>
        /// Passes the frame's back stack and a one-item list holding this page's type to
        /// BackstackHelper.RemoveViews.
        /// </summary>
        private void ButtonSave_OnClick(object sender, EventArgs e)
        {
            var stack = Frame.BackStack;
            BackstackHelper.RemoveViews(stack,
                new[] {typeof (NewInterestReportView)}.ToList());
        }

        private void ChangedText(object sender, KeyRoutedEventArgs e)
        {
            MarkDataAsChanged();            
        }

        private void ButtonNewInteressedPerson_OnClick(object sender, RoutedEventArgs e)
        {
            MarkDataAsChanged();
        }

        private void MarkDataAsChanged()
        {
            ViewModel.DataHasChanged = true;
        }
    }
}

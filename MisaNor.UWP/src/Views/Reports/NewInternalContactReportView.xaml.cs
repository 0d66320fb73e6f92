/*
 * Code-behind for the internal contact report page. It turns on the base page's simple loading and
 * saving dialogs, marks the report as changed on key presses, and on save hands the back stack to
 * BackstackHelper together with this page's type.
 */
using MisaNor.Core.ViewModels.Reports;
using MisaNor.UWP.Common.BasePages;
using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using MisaNor.UWP.Application;

namespace MisaNor.UWP.Views.Reports
{
    public sealed partial class NewInternalContactReportView : BasePage
    {
        public new NewInternalContactReportViewModel ViewModel
        {
            get => (NewInternalContactReportViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public NewInternalContactReportView()
        {
            this.InitializeComponent();         
            this.ShowsSimpleLoadingDialog = true;
            this.ShowsSimpleSavingDialog = true;
        }

        private void ButtonSave_OnClick(object sender, EventArgs e)
        {
            var stack = Frame.BackStack;
            BackstackHelper.RemoveViews(stack,
                new List<Type> { typeof(NewInternalContactReportView) });
        }

        /// <summary>
        /// Marks the view model data as changed on every key press routed here, including keys that
        /// change no text.
        /// </summary>
        private void TextHasChanged(object sender, KeyRoutedEventArgs e)
        {
            ViewModel.DataHasChanged = true;
        }
    }
}

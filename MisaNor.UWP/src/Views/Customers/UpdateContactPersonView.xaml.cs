/*
 * Code-behind for the contact person editing page. After a save, entries of this view's type are
 * taken out of the frame's back stack. Key presses mark the navigation view model's data as
 * changed.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.UWP.Common.BasePages;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class UpdateContactPersonView : BasePage
    {
        public new UpdateContactPersonViewModel ViewModel
        {
            get => (UpdateContactPersonViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public UpdateContactPersonView()
        {
            InitializeComponent();
        }

        private void ButtonSave_OnClick(object sender, EventArgs e)
        {
            var backstackViewList = Frame.BackStack;
            var views = new List<Type>();

            // RemoveViews receives the frame's back stack and a list holding only this page's
            // type, so editing pages of this type are pruned from back navigation.
            views.Add(typeof(UpdateContactPersonView));
            Application.BackstackHelper.RemoveViews(backstackViewList, views);
        }

        private void MarkAsModified(object sender, KeyRoutedEventArgs e)
        {
            // The flag is set only when the DataContext is a BaseNavigationViewModel; otherwise
            // the key press changes nothing.
            if (DataContext is Core.ViewModels.Navigation.BaseNavigationViewModel baseNavigationViewModel)
                baseNavigationViewModel.DataHasChanged = true;
        }
    }
}

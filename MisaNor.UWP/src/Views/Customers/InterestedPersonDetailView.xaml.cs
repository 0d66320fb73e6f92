/*
 * Code-behind for an interested person's detail page. It prunes the frame's back stack of
 * interested-person pages after a delete click, or when the page is left after the person was
 * converted, and forwards report clicks to the view model.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class InterestedPersonDetailView : BasePage
    {
        public new InterestedPersonDetailViewModel ViewModel
        {
            get => (InterestedPersonDetailViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public InterestedPersonDetailView()
        {
            this.InitializeComponent();
        }

        private void ButtonDelete_OnClick(object sender, EventArgs e)
        {
            // Only this page's own type is passed, so the pages before it in the back stack are
            // left alone.
            BackstackHelper.RemoveViews(Frame.BackStack, new List<Type>
            {
                typeof(InterestedPersonDetailView)
            });
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // This check runs on every navigation away from the page; for a person who was not
            // converted, the back stack is left unchanged.
            if (ViewModel.IsPersonConverted)
            {
                // After a conversion, all three interested-person page types are passed, covering
                // the management list and the update page as well as this detail page.
                BackstackHelper.RemoveViews(Frame.BackStack, new List<Type>
                {
                    typeof(InterestedPersonDetailView),
                    typeof(InterestedPersonsManagementView),
                    typeof(UpdateInterestedPersonView)
                });
            }
        }

        private void InterestReports_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var report = e.ClickedItem as InterestReport;
            // Items that are not InterestReport instances are ignored rather than being passed on
            // as null.
            if (report == null)
                return;
            ViewModel.ShowInterestedReport(report);
        }
    }
}

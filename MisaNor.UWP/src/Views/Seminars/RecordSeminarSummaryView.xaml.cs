/*
 * Summary page for recorded seminar orders. While the page is current, it listens to the view
 * model's FireAfterInit event, and each time the event fires it rebuilds SeminarPanel with one
 * summary control per seminar or consultant-use cart item. The subscription is added on navigating
 * to the page and removed on navigating away. The finish button hands the frame's back stack and
 * the two seminar-recording page types to BackstackHelper.RemoveViews.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MisaNor.Core.Exceptions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Seminars;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Orders;
using MisaNor.UWP.Controls.Seminars;
using MvvmCross.ViewModels;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Seminars
{
    public sealed partial class RecordSeminarSummaryView : BasePage
    {
        public new RecordSeminarSummaryViewModel ViewModel
        {
            get => (RecordSeminarSummaryViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

        private void ReactionAfterInit(object sender, EventArgs e)
        {
            // Clearing first means a repeated FireAfterInit replaces the controls instead of
            // appending duplicates.
            SeminarPanel.Children.Clear();

            foreach (var seminar in ViewModel.Seminars)
            {
                var toShow = seminar as ShoppingCartItemSeminar;
                var consultantUseToShow = seminar as ShoppingCartItemConsultantUse;

                // The two type checks are independent: an item of neither type gets no control,
                // and an item matching both types would get two.
                if (toShow != null)
                {
                    var control = new SeminarSummaryControl(toShow);
                    SeminarPanel.Children.Add(control);
                }

                if (consultantUseToShow != null)
                {
                    var control = new SeminarConsultantUseSummaryControl(consultantUseToShow);
                    SeminarPanel.Children.Add(control);
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Paired with the removal in OnNavigatedFrom, so the handler is not attached a second
            // time after returning to the page.
            ViewModel.FireAfterInit += ReactionAfterInit;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.FireAfterInit -= ReactionAfterInit;
            base.OnNavigatedFrom(e);
        }

        private void FinishSeminarOrderButton_OnClick(object sender, EventArgs e)
        {
            var backstackItems = Frame.BackStack;
            var typesToRemove = new List<Type>();
            typesToRemove.Add(typeof(RecordSeminarSummaryView));
            typesToRemove.Add(typeof(RecordSeminarView));
            BackstackHelper.RemoveViews(backstackItems, typesToRemove);
        }

    }
}

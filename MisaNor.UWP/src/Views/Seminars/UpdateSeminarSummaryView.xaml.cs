/*
 * Code-behind for the seminar update summary page. While the page is shown, it listens for the
 * view model's FireAfterInit event. Each time that event fires, the panel is rebuilt with one
 * summary control per seminar or consultant-use cart item. The button handler passes the frame's
 * back stack and this page type and UpdateSeminarView to the back stack helper for removal.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Seminars;
using MisaNor.UWP.Common;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Seminars;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Seminars
{
    public sealed partial class UpdateSeminarSummaryView : BasePage
    {

        public new UpdateSeminarSummaryViewModel ViewModel
        {
            get => (UpdateSeminarSummaryViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        private void ReactionAfterInit(object sender, EventArgs e)
        {
            // Clearing first keeps repeated FireAfterInit events from stacking duplicate controls.
            SeminarPanel.Children.Clear();
            foreach (var seminar in ViewModel.Seminars)
            {
                // Controls are appended in the order of ViewModel.Seminars. Items of neither type
                // add nothing.
                if (seminar is ShoppingCartItemSeminar model)
                {
                    var control = new SeminarSummaryControl(model);
                    SeminarPanel.Children.Add(control);
                }

                if (seminar is ShoppingCartItemConsultantUse modelCU)
                {
                    var control = new SeminarConsultantUseSummaryControl(modelCU);
                    SeminarPanel.Children.Add(control);
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The handler is removed again in OnNavigatedFrom, so the view model stops calling
            // back into a page that is no longer shown.
            ViewModel.FireAfterInit += ReactionAfterInit;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.FireAfterInit -= ReactionAfterInit;
            base.OnNavigatedFrom(e);
        }
        
        private void CustomButton_OnClick(object sender, EventArgs e)
        {
            var stack= Frame.BackStack;
            var types = new List<Type> { typeof(UpdateSeminarSummaryView), typeof(UpdateSeminarView) };
            UWP.Application.BackstackHelper.RemoveViews(stack,types);
        }
    }
}

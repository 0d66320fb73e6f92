/*
 * Serves as the page for a new holiday request, reacting to its view model while the page is
 * shown. Navigating to the page subscribes to the view model's range-reason event and to changes
 * in its KindWrappers collection, and navigating away unsubscribes both. Each collection change
 * refreshes the last section's type binding and scrolls the section list to the bottom. When the
 * view model raises the range-reason event, a dialog asks for a justification.
 */
using System;
using Windows.UI.Xaml.Navigation;
using System.Collections.Specialized;
using System.Linq;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Common.Debugging;
using WinRTXamlToolkit.Controls.Extensions;

namespace MisaNor.UWP.Views.Holidays
{
    public sealed partial class NewHolidayRequestView : BasePage
    {
        /// <summary>
        /// Hides the base property with a typed view, so a base view model of any other type makes
        /// the getter throw InvalidCastException.
        /// </summary>
        public new NewHolidayRequestViewModel ViewModel
        {
            get => (NewHolidayRequestViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
        
        public NewHolidayRequestView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Handlers attached here are removed in OnNavigatedFrom, so repeated visits do not
            // stack duplicate handlers.
            ViewModel.ShowRangeReason += ViewModelOnShowRangeReason;

            ViewModel.KindWrappers.CollectionChanged += KindWrappersOnCollectionChanged;
            
            // Runs once right away so sections present before subscribing get the same refresh and
            // scroll.
            HandleCollectionChanged();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.ShowRangeReason -= ViewModelOnShowRangeReason;

            ViewModel.KindWrappers.CollectionChanged -= KindWrappersOnCollectionChanged;
            
            base.OnNavigatedFrom(e);
        }

        private void ReasonDelete_Clicked(object sender, EventArgs e)
        {
            var button = sender as CustomButton;
            
            if (button == null) return;

            // 'as' yields null when the DataContext is not a HolidayKindWrapper, and that null is
            // passed on to RemoveSection.
            var section = button.DataContext as Core.Wrapper.Holidays.HolidayKindWrapper;
            
            ViewModel.RemoveSection(section);
        }

        private async void ViewModelOnShowRangeReason(object sender, EventArgs eventArgs)
        {
            const string description = "Ausgleichstage dürfen nur innerhalb von maximal drei Monaten genommen " +
                                       "werden. Bitte begründen Sie die Verspätung.";

            var dialog = new ChangeReasonDialog("Achtung", null, null, true, description, "Begründung");

            var results = await dialog.ShowAsync();
        }

        private void KindWrappersOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            HandleCollectionChanged();
        }

        private void HandleCollectionChanged()
        {
            var last = ViewModel.KindWrappers.LastOrDefault();
            
            // An empty collection, for example after removing the last section, returns with
            // nothing to refresh.
            if (last == null) return;

            try
            {
                last.UpdateTypeBinding();

                // Scrolling proceeds only when the list already has a ScrollViewer in its visual
                // tree.
                var scrollViewer = SectionList.GetFirstDescendantOfType<Windows.UI.Xaml.Controls.ScrollViewer>();
                
                if (scrollViewer != null)
                {
                    SectionList.ScrollToBottom();
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged instead of rethrown, so a failure here does not escape the
                // collection-change handler.
                Logger.Log(e.Message);
                Logger.Log(e.StackTrace);
            }
        }
    }
}

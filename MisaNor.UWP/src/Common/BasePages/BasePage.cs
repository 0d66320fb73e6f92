/*
 * Base page for MvvmCross UWP pages that ties the view model's lifecycle to frame navigation and
 * mirrors its loading state into one shared LoadingDialog. OnNavigatedTo notifies the view model,
 * subscribes to ClearNavigationCache and PropertyChanged and opens the dialog if loading is
 * already under way. OnNavigatedFrom reverses those steps and closes an open dialog. The
 * PropertyChanged handler maps property names to showing, hiding or refreshing the dialog, and
 * ResetPageCache is run whenever the view model raises ClearNavigationCache.
 */
using System;
using MisaNor.Core.ViewModels;
using MisaNor.Core.ViewModels.Navigation;
using MvvmCross.Commands;
using MvvmCross.Platforms.Uap.Views;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Navigation;
using MisaNor.UWP.Controls.Dialog;

using System.Collections.Generic;
using System.ComponentModel;
using MisaNor.UWP.Application;
using MisaNor.UWP.Views.Tours;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;


namespace MisaNor.UWP.Common.BasePages
{
    public class BasePage : MvxWindowsPage
    {
        public BaseNavigationViewModel BaseViewModel
        {
            get { return (BaseNavigationViewModel) ViewModel; }
            set { ViewModel = value; }
        }

        /// <summary>
        /// Created lazily by ToggleLoadingDialog and reused afterwards; it stays null until the
        /// first show or hide request, which is why the refresh branches check it for null.
        /// </summary>
        private LoadingDialog _dlg;

        /// <summary>
        /// Opt-in for subclasses; mandatory loading opens the dialog whether or not this is set.
        /// </summary>
        public bool ShowsSimpleLoadingDialog { get; set; }

        public bool ShowsSimpleSavingDialog { get; set; }

        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            BaseViewModel.BecameVisible();
            BaseViewModel.AddListener();

            BaseViewModel.ClearNavigationCache += BaseViewModelOnClearNavigationCache;

            // Mandatory loading takes precedence and opens the dialog without copying the
            // messages, which only the simple loading branch does.
            if (BaseViewModel.IsMandatoryLoading)
            {
                ToggleLoadingDialog(true);
            }
            else if (ShowsSimpleLoadingDialog && BaseViewModel.IsLoading)
            {
                ToggleLoadingDialog(true);

                // Only non-blank messages overwrite the text the dialog already shows.
                if (!string.IsNullOrWhiteSpace(BaseViewModel.LoadingMessage))
                {
                     _dlg.LoadingMessage = BaseViewModel.LoadingMessage;
                }

                if (!string.IsNullOrWhiteSpace(BaseViewModel.SubLoadingMessage))
                {
                    _dlg.SubLoadingMessage = BaseViewModel.SubLoadingMessage;
                }
            }

            // This can only switch UserDeselectable off: it stays true only if it was true and
            // ContainsTypes reports neither tour page type in the back stack.
            BaseViewModel.UserDeselectable = BaseViewModel.UserDeselectable &&
                !BackstackHelper.ContainsTypes(Frame.BackStack, new List<Type> { typeof(TourManagementView), typeof(TourView) }, false);

            // Subscribed after the initial dialog state is set, so that state is not applied a
            // second time from events.
            BaseViewModel.PropertyChanged += BaseViewModelOnPropertyChanged;
        }

        private void BaseViewModelOnClearNavigationCache(object sender, EventArgs eventArgs)
        {
            ResetPageCache();
        }


        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Each subscription made in OnNavigatedTo is removed here; a cached page that is
            // navigated to again would otherwise receive every event twice.
            BaseViewModel.RemoveListener();
            BaseViewModel.BecameInvisible();
            BaseViewModel.PropertyChanged -= BaseViewModelOnPropertyChanged;
            BaseViewModel.ClearNavigationCache -= BaseViewModelOnClearNavigationCache;

            //Device is going into sleep mode when a dialog is open
            if (_dlg != null && _dlg.IsOpen)
            {
                _dlg.Close();
            }
            base.OnNavigatedFrom(e);
        }

        private void BaseViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Property names are compared as literal strings, so renaming a view model property
            // silently breaks this mapping.
            if (args.PropertyName.Equals("IsMandatoryLoading"))
            {
                ToggleLoadingDialog(BaseViewModel.IsMandatoryLoading);
            }
            else if (ShowsSimpleLoadingDialog && args.PropertyName.Equals("IsLoading"))
            {
                ToggleLoadingDialog(BaseViewModel.IsLoading);
            }
            else if (ShowsSimpleSavingDialog && args.PropertyName.Equals("IsSaving"))
            {
                ToggleLoadingDialog(BaseViewModel.IsSaving);
            }
            else if ((ShowsSimpleLoadingDialog && args.PropertyName.Equals("LoadingMessage") || args.PropertyName.Equals("SubLoadingMessage") || args.PropertyName.Equals("Progress") || args.PropertyName.Equals("ShowProgressBar")) && _dlg != null)
            {
                _dlg.LoadingMessage = BaseViewModel.LoadingMessage;
                _dlg.SubLoadingMessage = BaseViewModel.SubLoadingMessage;
                _dlg.Progress = BaseViewModel.Progress;
                _dlg.ShowProgressBar = BaseViewModel.ShowProgressBar;
            }
            else if (ShowsSimpleLoadingDialog && args.PropertyName.Equals("CancelLoadingCommand") && _dlg != null)
            {
                _dlg.CancelCommand = BaseViewModel.CancelLoadingCommand;
            }
            else if (ShowsSimpleLoadingDialog && args.PropertyName.Equals("CanCancelLoading") && _dlg != null)
            {
                // When cancelling becomes unavailable the dialog's cancel command is cleared
                // rather than left in place.
                _dlg.CancelCommand = BaseViewModel.CanCancelLoading ? BaseViewModel.CancelLoadingCommand : null;
            }
        }


        private async void ToggleLoadingDialog(bool show)
        {
            _dlg = _dlg ?? new LoadingDialog();
            // The command is only ever assigned here, never cleared, so the dialog keeps an
            // earlier command when cancelling is currently unavailable.
            if (BaseViewModel.CancelLoadingCommand != null && BaseViewModel.CanCancelLoading)
            {
                _dlg.CancelCommand = BaseViewModel.CancelLoadingCommand;
            }

            if (show)
            {
                // The method is async void, so the caller continues as soon as ShowAsync first
                // yields and never observes when the dialog closes.
                await _dlg.ShowAsync();
            }
            else
            {
                _dlg.Close();
            }

        }

        /// <summary>
        /// Damit soll der automatische Aufruf der OnNavigatedTo-Methode für PageCache gepageviewmodels nach Daten modifikationen gespeichert.
        /// So müssen die seiten nicht manuell navigiert sein
        /// </summary>
        protected void ResetPageCache()
        {
            // A non-null Parent is cast to Frame, which throws if the page sits in another
            // container; without a parent the window content is used only if it is a Frame.
            if (Parent != null)
            {
                // Setting CacheSize to 0 makes the frame drop its cached page instances, and
                // restoring the old value keeps the cache limit for later navigations.
                int oldCache = ((Frame)Parent).CacheSize;
                ((Frame)Parent).CacheSize = 0;
                ((Frame)Parent).CacheSize = oldCache;
            }
            else
            {
                UIElement rootFrame = Window.Current.Content;
                if (rootFrame is Frame)
                {
                    int oldCache = ((Frame)rootFrame).CacheSize;
                    ((Frame)rootFrame).CacheSize = 0;
                    ((Frame)rootFrame).CacheSize = oldCache;
                }
            }
        }
    }
}

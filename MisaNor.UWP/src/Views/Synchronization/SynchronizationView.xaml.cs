/*
 * Runs the synchronization page. The user starts a sync here, and when the view model raises its
 * continue event, the page calculates coordinates for stored locations through a map control and
 * saves the results in pages before telling the view model to finish. Navigation hooks attach and
 * detach the view model's progress registration and its cancel and continue events. The cancel
 * handler stops the map's calculation and clears the `_map` field, which the calculation loop also
 * uses. Tapping a list item opens that item's view, and holding or right-tapping opens a context
 * flyout for the pressed item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Extensions.Models.Synchronizable;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.ViewModels.Synchronization;
using MisaNor.Core.Wrapper.Synchronizable;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Tours;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MapControl = MisaNor.UWP.Controls.Tours.MapControl;

namespace MisaNor.UWP.Views.Synchronization
{
    public sealed partial class SynchronizationView : BasePage
    {
        public SynchronizationViewModel ViewModel
        {
            // Casts the base page's view model, so this throws an InvalidCastException if the base
            // holds a different view model type.
            get => (SynchronizationViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        private readonly ListViewFlyout<Grid>          _errorFlyout;
        /// <summary>
        /// Wrapper of the error item whose flyout was opened last. It is set in ShowErrorFlyout,
        /// read by the retry action and cleared after a retry.
        /// </summary>
        private          SynchronizableWrapper         _holdingError;
        private readonly ListViewFlyout<Grid>          _syncFlyout;
        private          SynchronizableWrapper         _holdingSync;
        /// <summary>
        /// Map that performs the current calculation, or null when none is running.
        /// </summary>
        private          MapControl                    _map;
        
        /// <summary>
        /// Progress counter, reset at the start of each calculation run and increased by
        /// MapOnLocationCalculated.
        /// </summary>
        private int  _locationsCalculated       = 0;
        private int  _locationsCount            = 0;
        /// <summary>
        /// A single slot, so progress updates from LocationCalculated callbacks are applied one at
        /// a time.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim    = new SemaphoreSlim(1, 1);

        private ILocationService locationService = null;
        
        public SynchronizationView()
        {
            this.InitializeComponent();

            // This local function adapts the Task-returning RetrySync to the flyout's Action
            // entries. It reads _holdingError when invoked, not when the dictionary is built.
            async void Retry() => await RetrySync(_holdingError);
            var lvf = new Dictionary<string, Action> {
                                                         { "Erneut versuchen", Retry},
                                                     };
            ShowsSimpleLoadingDialog = true;
            _errorFlyout             = new ListViewFlyout<Grid>(lvf);
            
            // The sync flyout is created with no entries.
            var lvs = new Dictionary<string, Action>();
            _syncFlyout = new ListViewFlyout<Grid>(lvs);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Paired with the unregister call and event removals in OnNavigatedFrom, so handlers
            // stop running once the page is left.
            ViewModel.ReqisterProgressOnService();
            
            ViewModel.CancelSync += CancelSync;
            ViewModel.ContinueSync += ViewModelOnContinueSync;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            ViewModel.UnreqisterProgressOnService();
            
            ViewModel.CancelSync -= CancelSync;
            ViewModel.ContinueSync -= ViewModelOnContinueSync;
        }

        private void SyncList_ItemTap(object sender, TappedRoutedEventArgs e)
        {
            // Taps from anything other than a Grid bound to a SynchronizableWrapper are ignored.
            if (!(sender is Grid grid))
                return;

            if (!(grid.DataContext is SynchronizableWrapper wrapper))
                return;

            wrapper.Synchronizable.ShowView();
        }

        private void SyncList_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowSyncFlyout(sender, e.OriginalSource);
        }

        private void SyncList_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowSyncFlyout(sender, e.OriginalSource);
        }

        private void ErrorList_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowErrorFlyout(sender, e.OriginalSource);
        }

        private void ErrorList_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowErrorFlyout(sender, e.OriginalSource);
        }

        private void ShowSyncFlyout(object sender, object element)
        {
            if (sender is Grid grid)
                _holdingSync = grid.DataContext as SynchronizableWrapper;

            _syncFlyout.ShowFlyout(sender, element);
        }

        private void ShowErrorFlyout(object sender, object element)
        {
            if (sender is Grid grid)
                _holdingError = grid.DataContext as SynchronizableWrapper;

            _errorFlyout.ShowFlyout(sender, element);
        }

        private async Task RetrySync(SynchronizableWrapper wrapper)
        {
            var messageDialog = new MessageDialog("Nicht implementiert", "Achtung");
            await messageDialog.ShowAsync();

            _holdingSync = null;
            _holdingError = null;
        }

        private async void Sync_OnClick(object sender, EventArgs e)
        {
            // A sync starts only with a network connection. Otherwise a popup is shown, and its OK
            // button ends the sync flow through AcceptNoInternetConnection.
            if (ViewModel.NetworkConnection.IsConnectedToNetwork())
                try
                {
                    await ViewModel.StartSync();
                }
                catch (Exception ex)
                {
                    // The loading flags are cleared so the page is not left in a loading state,
                    // and the exception is then rethrown unchanged.
                    ViewModel.IsLoading = false;
                    ViewModel.IsMandatoryLoading = false;
                    throw;
                }
            else
            {
                Mvx.IoCProvider.Resolve<IPopupCreator>().ShowSimplePopup(
                                                                         new PopupOptions(
                                                                                          "Vorsicht",
                                                                                          "Aktuell scheint keine Online-Verbindung zur Zentrale möglich. Prüfen Sie Ihre Internet-Verbindung. Sollte die Verbindung trotz vorhandener Internet-Verbindung nicht funktionieren, wenden Sie sich an den Administrator.",
                                                                                          "OK",
                                                                                          null,
                                                                                          AcceptNoInternetConnection,
                                                                                          null),
                                                                         false);
            }
        }
        
        private async void AcceptNoInternetConnection()
        {
            Logger.Log(nameof(AcceptNoInternetConnection), Severity.Info);
            // Passing false makes ContinueSync call FinishSync at once and skip the location
            // calculation.
            await ContinueSync(false);
        }

        private async void ViewModelOnContinueSync(object sender, EventArgs eventArgs)
        {
            Logger.Log(nameof(ViewModelOnContinueSync), Severity.Info);
            await ContinueSync();
        }
        
        private async Task ContinueSync(bool success = true)
        {
            Logger.Log(nameof(ContinueSync), Severity.Info);
            // The service's static cancel flag also cuts the flow short, going straight to
            // FinishSync.
            if (SynchronizationService.CancelSync || !success)
            {
                Logger.Log("Cancel sync", Severity.Debug);
                await ViewModel.FinishSync();
                return;
            }

            try
            {
                // Calculation errors are logged and swallowed so FinishSync below still runs.
                await CalcLocationsAndRoutes();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }

            await ViewModel.FinishSync(); 
        }

        private void CancelSync(object sender, EventArgs eventArgs)
        {
            // With no calculation running there is nothing to stop.
            if (_map == null)
                return;
            
            _map.StopCalculation();
            _map = null;
        }

        private async Task CalcLocationsAndRoutes()
        {
            Logger.Log(nameof(CalcLocationsAndRoutes), Severity.Info);
            // Maximum number of locations handed to the map in one batch.
            const int pagedLimit             = 5000;

            ITourService tourService = null;

            // Both services must resolve. If either fails, the method logs and returns, and
            // ContinueSync then finishes the sync. locationService is kept in the field.
            if (!Mvx.IoCProvider.TryResolve<ILocationService>(out locationService) || !Mvx.IoCProvider.TryResolve<ITourService>(out tourService))
            {
                Logger.Log($"Konnte Service nicht auflösen. {nameof(locationService)}={locationService}; {nameof(tourService)}={tourService}", Severity.Warning);
                return;
            }
            
            ViewModel.LoadingMessage          = "Berechne Koordinaten ...";
            ViewModel.IsLoading               = true;

            _map                = new MapControl();

            // Only locations not yet calculated that have a city or a postal code are processed.
            var allLocations = await locationService.GetAllLocations(item => !item.LocationCalculated && (item.City != null || item.PostalCode != null));

            _locationsCount = allLocations.Count;
            _locationsCalculated = 0;
            ViewModel.SubLoadingMessage = $"0/{_locationsCount}";
            // The handler is subscribed before the first batch so the counter sees every callback.
            _map.LocationCalculated += MapOnLocationCalculated;
            
            int skip       = 0;
            // Example with 12000 locations: the batches are 0–4999 and 5000–9999 (take 5000 each),
            // then 10000–11999 (take 2000), and after that skip 15000 ends the loop.
            int take       = Math.Min(pagedLimit, allLocations.Count);

            while (skip < _locationsCount)
            {
                var list = allLocations.Skip(skip).Take(take);

                _map.Locations = new List<Location>(list);
                // Each batch gets the user's address from the view model along with its locations.
                _map.UserAddress = ViewModel.UserAddress;
                skip += pagedLimit;
                // For the final pass, take can become zero or negative, but the loop condition is
                // checked before it is used again.
                take = Math.Min(pagedLimit, allLocations.Count - skip);

                var result = await _map.CalculateLocations();

                // A batch is saved only when the map returned at least one location.
                if (result != null && result.Any())
                    await locationService.SaveLocations(result);
            }
            
            // CancelSync may already have set _map to null, so unsubscribing is guarded.
            if (_map != null)
                _map.LocationCalculated -= MapOnLocationCalculated; 

            _map = null;
        }

        private async void MapOnLocationCalculated(object sender, EventArgs eventArgs)
        {
            await _semaphoreSlim.WaitAsync();
            
            // The count is increased inside the semaphore, and the progress text then reads, for
            // example, 37/12000.
            Interlocked.Increment(ref _locationsCalculated);
            
            ViewModel.SubLoadingMessage = $"{_locationsCalculated}/{_locationsCount}";
            
            _semaphoreSlim.Release();
        }
    };
}

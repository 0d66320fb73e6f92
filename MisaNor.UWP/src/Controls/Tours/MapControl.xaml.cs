/*
 * Manages a map control that places tour locations as pins, fills in missing coordinates, and
 * draws one driving route through them. InitData starts the work on the UI thread in this order:
 * clear the map, resolve coordinates (first in one batch through ISynchronizationService, then one
 * location at a time with a fallback to MapLocationFinder), compute and draw the route, then
 * report the results through commands and events. The location lists, the active route and one
 * cancellation token source are shared by all steps. StopCalculation cancels that token, so the
 * loops stop and the loading text is no longer updated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.UWP.Converters;
using Prinonor.Common.Debugging;
using MvvmCross;
using Windows.ApplicationModel;
using Windows.Devices.Geolocation;
using Windows.Services.Maps;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Maps;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Tours
{
    public sealed partial class MapControl
    {
        /// <summary>
        /// Locations that received a pin, plus the user's address once it is placed; GetArea falls
        /// back to this list when _saveLocations is null.
        /// </summary>
        private List<Location> _locations;
        /// <summary>
        /// MapRoute from the last successful route calculation; ZoomToLocation prefers its bounding
        /// box when fitting the whole tour.
        /// </summary>
        private MapRoute _activeRoute;
        /// <summary>
        /// Every location passed through HandleLocation, in processing order, whether or not it is
        /// valid; it is the default input for the route and is passed to UpdateLocations.
        /// </summary>
        private List<Location> _saveLocations;
        /// <summary>
        /// Shared cancellation flag read by the calculation loops and by the loading-text helpers;
        /// InitData replaces it, so a cancel only lasts until the next InitData.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        // Define a dependency property
        public static readonly DependencyProperty UpdateLocationsProperty =
            DependencyProperty.Register(nameof(UpdateLocations), typeof(ICommand), typeof(MapControl),
                new PropertyMetadata(null));
        /// <summary>
        /// Raised with the resolved Location as the sender after each successful geocoding step.
        /// </summary>
        public event EventHandler LocationCalculated;

        /// <summary>
        /// Executed at the end of InitData with the processed location list, unless the run was
        /// cancelled.
        /// </summary>
        public ICommand UpdateLocations
        {
            get => (ICommand) GetValue(UpdateLocationsProperty);
            set => SetValue(UpdateLocationsProperty, value);
        }
        /// <summary>
        /// Raised after UpdateLocations at the end of an InitData run that was not cancelled.
        /// </summary>
        public event EventHandler LocationsUpdated;

        public static readonly DependencyProperty PinTappedProperty = DependencyProperty.Register(nameof(PinTapped),
            typeof(ICommand), typeof(MapControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Executed with the integer parsed from a tapped pin's title.
        /// </summary>
        public ICommand PinTapped
        {
            get => (ICommand) GetValue(PinTappedProperty);
            set => SetValue(PinTappedProperty, value);
        }

        public static readonly DependencyProperty LocationsProperty = DependencyProperty.Register(nameof(Locations),
            typeof(List<Location>), typeof(MapControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Input locations; CalculateLocations returns an empty list while this is null.
        /// </summary>
        public List<Location> Locations
        {
            get => (List<Location>) GetValue(LocationsProperty);
            set => SetValue(LocationsProperty, value);
        }

        #region UserAdress

        public static readonly DependencyProperty UserAddressProperty = DependencyProperty.Register(
            nameof(UserAddress),
            typeof(Address), typeof(MapControl),
            new PropertyMetadata(null, AddressPropertyChangedCallback));

        /// <summary>
        /// Source of the start and end point of the route; InsertUserAdress logs and skips the
        /// user's address while it is null.
        /// </summary>
        public Address UserAddress
        {
            get => (Address) GetValue(UserAddressProperty);
            set => SetValue(UserAddressProperty, value);
        }

        /// <summary>
        /// Only a non-null new value of the right control type gets past the checks; clearing the
        /// property does nothing here.
        /// </summary>
        private static void AddressPropertyChangedCallback(DependencyObject dO,
            DependencyPropertyChangedEventArgs dOChangedEventArgs)
        {
            var obj = dO as MapControl;
            var address = dOChangedEventArgs.NewValue as Address;

            if (obj == null || address == null)
                return;

            obj.UserAddress = address;
        }

        #endregion

        public static readonly DependencyProperty ErrorCommandProperty = DependencyProperty.Register(
            nameof(ErrorCommand),
            typeof(ICommand), typeof(MapControl),
            new PropertyMetadata(null));

        public ICommand ErrorCommand
        {
            get => (ICommand) GetValue(ErrorCommandProperty);
            set => SetValue(ErrorCommandProperty, value);
        }

        public static readonly DependencyProperty UserLocationUpdatedProperty =
            DependencyProperty.Register(nameof(UserLocationUpdated), typeof(ICommand), typeof(MapControl),
                new PropertyMetadata(null));

        public ICommand UserLocationUpdated
        {
            get => (ICommand) GetValue(UserLocationUpdatedProperty);
            set => SetValue(UserLocationUpdatedProperty, value);
        }

        public static readonly DependencyProperty RouteOptionProperty = DependencyProperty.Register(
            nameof(RouteOption),
            typeof(RouteOption), typeof(MapControl),
            new PropertyMetadata(RouteOption.Highway));

        /// <summary>
        /// Defaults to Highway; AvoidHighway adds a highway restriction to the route request, and
        /// the option is copied onto the Route and on every connection.
        /// </summary>
        public RouteOption RouteOption
        {
            get => (RouteOption) GetValue(RouteOptionProperty);
            set => SetValue(RouteOptionProperty, value);
        }

        public static readonly DependencyProperty RoutesProperty = DependencyProperty.Register(
            nameof(Routes),
            typeof(List<Route>), typeof(MapControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Only checked for null by CalcAndDrawRoute; the computed routes are returned rather than
        /// stored here.
        /// </summary>
        public List<Route> Routes
        {
            get => (List<Route>) GetValue(RoutesProperty);
            set => SetValue(RoutesProperty, value);
        }

        public static readonly DependencyProperty SelectedCustomerProperty = DependencyProperty.Register(
            nameof(SelectedCustomer),
            typeof(CustomerTourWrapper), typeof(MapControl),
            new PropertyMetadata(null, SelectedCustomerChanged));

        public CustomerTourWrapper SelectedCustomer
        {
            get => (CustomerTourWrapper) GetValue(SelectedCustomerProperty);
            set => SetValue(SelectedCustomerProperty, value);
        }

        /// <summary>
        /// async void change callback, so exceptions from the await are caught inside and the
        /// caller never waits for the zoom.
        /// </summary>
        private static async void SelectedCustomerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var map = d as MapControl;
            if (map == null)
                return;

            var customer = e.NewValue as CustomerTourWrapper;

            try
            {
                // A null customer gives a null location, which makes ZoomToLocation fit the view
                // to the whole tour instead of one point.
                var location =
                    customer?.Customer.Address
                        .Location;
                await map.ZoomToLocation(location);
            }
            catch (Exception exc)
            {
                Logger.Log(exc.Message, Severity.Error);
                // On any failure the view falls back to showing the whole tour area.
                await map.ZoomToLocation(null); 
            }

        }

        public static readonly DependencyProperty CancelProperty = DependencyProperty.Register(
            nameof(Cancel),
            typeof(bool), typeof(MapControl),
            new PropertyMetadata(false));

        public bool Cancel
        {
            get => (bool) GetValue(CancelProperty);
            set => SetValue(CancelProperty, value);
        }

        public static readonly DependencyProperty UpdateRoutesProperty = DependencyProperty.Register(
            nameof(UpdateRoutes),
            typeof(ICommand), typeof(MapControl),
            new PropertyMetadata(null));

        public ICommand UpdateRoutes
        {
            get => (ICommand) GetValue(UpdateRoutesProperty);
            set => SetValue(UpdateRoutesProperty, value);
        }

        public MapControl()
        {
            InitializeComponent();
            // Creates the token source up front so the loading-text helpers and StopCalculation
            // can read it before InitData runs.
            _cancelTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Resolves coordinates for all Locations and returns the processed list in the order it
        /// was handled: first the batch results, then the remaining locations one by one.
        /// </summary>
        public async Task<List<Location>> CalculateLocations()
        {
            if (Locations == null)
            {
                return new List<Location>();
            }

            // Resetting the list here is required because HandleLocation appends to it on every
            // call.
            _saveLocations = new List<Location>();
            CalcLocationResult result = null;
            var notCalcedCount = 0;

            try
            {
                // The batch step places pins for the locations it resolved and reports which
                // locations are still left.
                result = await AddLocations();
                notCalcedCount = result?.NotCalculated?.Count ?? 0;
            }
            catch (Exception exc)
            {
                Logger.Log(exc.Message, Severity.Error);
                Logger.Log(exc.StackTrace, Severity.Error);
                // If the batch step throws, every input location is treated as not yet calculated
                // and goes through the single-location path.
                result = new CalcLocationResult(0, Locations);
                notCalcedCount = Locations.Count;
            }

            // Only reached with a null result if AddLocations itself returned null; the list as
            // far as it was filled is returned.
            if (result?.NotCalculated == null)
            {
                return _saveLocations;
            }
            
            // The token is checked on each pass, so a cancel stops the loop between two locations,
            // not in the middle of one.
            for (var i = 0; !_cancelTokenSource.IsCancellationRequested && i < notCalcedCount; i++)
            {
                // Numbering continues after the batch: with CalculatedCount 3, the first remaining
                // location gets index 4 and the second gets 5; this index becomes the pin title
                // and its ZIndex.
                await AddGeoLoaction((result.CalculatedCount + i + 1), result.NotCalculated[i]);
            }

            return _saveLocations;
        }

        /// <summary>
        /// Berechnet die Locations, welche vom Synchronisationsdienst übernommen werden können.
        /// Locations, welche nicht berechnet werden, werden zurückgegeben.
        /// </summary>
        private async Task<CalcLocationResult> AddLocations()
        {
            // A null result (no Locations, or the service returned nothing) sends every location
            // to the single-location path.
            var calcedLocations = await CalcLocationsByPrinonor();
            if (calcedLocations == null)
            {
                // Reports zero calculated, so the caller numbers the remaining locations from 1.
                return new CalcLocationResult(0, Locations);
            }
            // Membership is checked with Contains on the list, which also covers locations that
            // already had LocationCalculated set: they were not sent to the service and so land in
            // this list, where AddGeoLoaction places them without recalculating.
            var notCalcedLocations = Locations
                .Where(item => !calcedLocations.Contains(item))
                .ToList();
            var count = calcedLocations.Count;

            // Pins from the batch are numbered from 0 in the order the service returned them.
            for (var i = 0; !_cancelTokenSource.IsCancellationRequested && i < count; i++)
            {
                HandleLocation(i, calcedLocations[i]);
            }

            // The count stored is the size of the resolved list, even if the loop above stopped
            // early on cancel.
            return new CalcLocationResult(calcedLocations.Count, notCalcedLocations);
        }

        /// <summary>
        /// Must run on the UI thread: it captures the current synchronization context, and the map
        /// and the loading mask are touched from the started task.
        /// </summary>
        public void InitData()
        {
            // The map service token comes from the app resources under MapControlKey; a missing or
            // blank entry throws before any work starts.
            var mapServiceToken = Windows.UI.Xaml.Application.Current.Resources["MapControlKey"] as string;
            if (string.IsNullOrWhiteSpace(mapServiceToken))
            {
                throw new ArgumentException("MapControlKey == null");
            }

            // The token is set both globally for MapService calls (geocoding and routing) and on
            // the map control itself.
            MapService.ServiceToken = mapServiceToken;
            BingMap.MapServiceToken = mapServiceToken;

            // A fresh token source clears any earlier StopCalculation, so the new run is not born
            // cancelled.
            _cancelTokenSource = new CancellationTokenSource();
            var uiThread = TaskScheduler.FromCurrentSynchronizationContext();
            // StartNew with an async lambda returns as soon as the lambda reaches its first await;
            // InitData does not wait for the run to finish, and the token only stops the task if
            // it is cancelled before it starts.
            Task.Factory.StartNew(async () =>
                {
                    SetLoadingMaskVisibility(true);
                    Logger.Log("Init Data", Severity.Debug);

                    // ClearMap sets _locations to null, so it is recreated right after to collect
                    // the pins of this run.
                    ClearMap();
                    AddLoadingText("Adressen werden geladen...");

                    // The pins for the user's address are added into this list too, by
                    // InsertUserAdress.
                    _locations = new List<Location>();
                    await CalculateLocations();
                    RemoveLoadingText("Adressen werden geladen...");
                    
                    // Uses _saveLocations as filled by CalculateLocations; the user's address is
                    // inserted into that same list here, so the list passed on below begins and
                    // ends with it when it is valid.
                    await CalcAndDrawRoute();

                    // Both notifications are skipped after a cancel, so bound view models only
                    // receive complete runs.
                    if (UpdateLocations != null && !_cancelTokenSource.IsCancellationRequested)
                    {
                        UpdateLocations.Execute(_saveLocations);
                    }

                    if (LocationsUpdated != null && !_cancelTokenSource.IsCancellationRequested)
                    {
                        LocationsUpdated(this, EventArgs.Empty);
                    }

                    SetLoadingMaskVisibility(false);
                },
                _cancelTokenSource.Token,
                TaskCreationOptions.PreferFairness,
                uiThread);
        }


        /// <summary>
        /// Cancels the running InitData work; the loops stop at their next token check and the
        /// loading text is cleared instead of updated.
        /// </summary>
        public void StopCalculation()
        {
            if (_cancelTokenSource == null) return;
            // Once cancelled, AddLoadingText adds nothing and RemoveLoadingText clears everything
            // until InitData creates a new token source.
            _cancelTokenSource.Cancel();
            SetLoadingMaskVisibility(true);
            // A null value makes RemoveLoadingText clear the whole loading text.
            RemoveLoadingText(null);
        }

        #region Konvertieren zu Geopoint, filtern der Nullwerte

        /// <summary>
        /// Returns null for a null location, which the Geopoint overload of IsLocationValid treats
        /// as invalid.
        /// </summary>
        private Geopoint GetGeopoint(Location location)
        {
            if (location == null) return null;

            var pos = new BasicGeoposition {Latitude = location.Latitude, Longitude = location.Longitude};
            return new Geopoint(pos);
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Removes all pins and routes and drops both location lists; _activeRoute is reset so
        /// ZoomToLocation no longer uses an old route's bounds.
        /// </summary>
        private void ClearMap()
        {
            try
            {
                BingMap.MapElements.Clear();
                BingMap.Routes.Clear();
                _locations?.Clear();
                _saveLocations?.Clear();
                _activeRoute = null;
                // Setting the lists to null after clearing them makes GetArea return null until
                // they are rebuilt.
                _locations = null;
                _saveLocations = null;
            }
            catch (NullReferenceException exc)
            {
                Logger.Log(exc.StackTrace, Severity.Error);
            }
        }

        /// <summary>
        /// A position counts as valid when at least one coordinate is non-zero; double.Epsilon is
        /// the smallest positive double, so (0, 0), the value of an unresolved location, is
        /// rejected and any other point passes.
        /// </summary>
        private bool IsLocationValid(Geopoint location)
        {
            return location != null &&
                   (Math.Abs(location.Position.Latitude) >= double.Epsilon ||
                    Math.Abs(location.Position.Longitude) >= double.Epsilon);
        }

        /// <summary>
        /// Same rule as the Geopoint overload, applied directly to a Location's coordinates.
        /// </summary>
        private bool IsLocationValid(Location location)
        {
            return location != null && (Math.Abs(location.Latitude) >= double.Epsilon ||
                                        Math.Abs(location.Longitude) >= double.Epsilon);
        }

        /// <summary>
        /// async void: callers do not wait for the zoom; hiding the mask shows the map and then
        /// zooms to the whole tour twice, once now and once after a short timer.
        /// </summary>
        private async void SetLoadingMaskVisibility(bool visible)
        {
            LoadingMask.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            BingMap.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
            if (!visible)
            {
                // A null location makes ZoomToLocation fit the whole tour area.
                await ZoomToLocation(null);
                var t = new DispatcherTimer();
                t.Interval = new TimeSpan(0, 0, 0, 0, 100); //100 Milliseconds
                t.Tick += (object source, object e) =>
                {
                    _ = ZoomToLocation(null);
                    t.Stop();
                    t = null;
                }; // Bug in Bing/uwpMapControl, erst nachdem die erste Position gezoomt wurde ist der Zoom korrekt. Der Aufruf ZoomToLocation(null) zoomt auf die zu diesem Zeitpunkt alte Location.
                t.Start();
            }
        }

        /// <summary>
        /// Places one location that the batch step did not resolve, geocoding it first when it has
        /// no usable coordinates.
        /// </summary>
        private async Task AddGeoLoaction(int index, Location location)
        {
            if (_cancelTokenSource.IsCancellationRequested)
            {
                Logger.Log("Cancel called");
                return; // Cancel getriggert
            }

            var pos1 = GetGeopoint(location);
            var address = GetAddressString(location);

            // Geocoding only runs when the coordinates are (0, 0) and the location was not already
            // marked calculated; a location marked calculated with (0, 0) is passed on as it is
            // and gets no pin.
            if (!IsLocationValid(pos1) && !location.LocationCalculated)
            {
                var calculatedLocation = await CalculateLocation(address, location);
                location = calculatedLocation;
            }

            // CalculateLocation can return the same object it was given with (0, 0) coordinates;
            // HandleLocation still records it but places no pin.
            HandleLocation(index, location);
        }

        /// <summary>
        /// Records one location and places its pin if it is valid; errors are only logged so one
        /// bad location does not stop the others.
        /// </summary>
        private void HandleLocation(int index, Location location)
        {
            try
            {
                var pos1 = GetGeopoint(location);
                // Any location with non-zero coordinates is marked calculated, even if it arrived
                // unmarked.
                if (IsLocationValid(location))
                {
                    location.LocationCalculated = true;
                }

                // Added before the validity check, so _saveLocations also holds locations that get
                // no pin; CalculateRouteForAllLocations filters them out again.
                _saveLocations.Add(location);

                // Both checks are needed: a location marked calculated with (0, 0) still gets no
                // pin.
                if (IsLocationValid(pos1) && location.LocationCalculated)
                {
                    var converter = new CustomerStateToImageConverter();
                    // The pin image is chosen from the customer state by the converter; the anchor
                    // (0.5, 1.0) puts the bottom centre of the image on the position.
                    var mapIcon = new MapIcon
                    {
                        Location = pos1,
                        Title = index.ToString(),
                        ZIndex = index,
                        Image = converter.Convert(location.CustomerState, null, null, null) as
                            RandomAccessStreamReference,
                        NormalizedAnchorPoint = new Windows.Foundation.Point(0.5, 1.0)
                    };
                    // The pin title carries the index that OnPinTapped parses back and passes to
                    // PinTapped.
                    BingMap.MapElements.Add(mapIcon);

                    // The null check skips this when ClearMap has dropped the list.
                    _locations?.Add(location);
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Turns a tapped pin into a PinTapped call with its index; pins whose title is not a
        /// number, such as the user-address pin titled AD, are ignored.
        /// </summary>
        private void OnPinTapped(object sender, TappedRoutedEventArgs tappedRoutedEventArgs)
        {
            if (PinTapped == null)
            {
                Logger.Log("Property PinTapped in xaml und ViewModel setzen!");
                return;
            }

            var pin = sender as MapIcon;
            if (pin == null) return;

            // The pin title is the index set by HandleLocation.
            if (int.TryParse(pin.Title, out var index))
            {
                PinTapped.Execute(index);
            }
        }

        /// <summary>
        /// Geocodes one address with MapLocationFinder, writing the result straight into the given
        /// location; it returns that same object in every case.
        /// </summary>
        private async Task<Location> CalcLocationByBing(string address, Location location)
        {
            var results = true;
            var i = 0;
            try
            {
                // Both branches below set results to false, so a request that completes ends the
                // loop after one try; an exception leaves the loop through the catch.
                while (results && i < GlobalConstants.RetryAfterMapRequest)
                {
                    AddLoadingText($"Adresse {address} wird berechnet...");
                    i++;

                    var pos = new BasicGeoposition {Latitude = 52.022216, Longitude = 8.523605}; // center position NRW
                    var center = new Geopoint(pos); // center geopoint
                    MapLocationFinderResult result = await MapLocationFinder.FindLocationsAsync(address, center);

                    // The loop ends as soon as the finder answers with success, even when no
                    // location matches the filter below.
                    if (result.Locations != null && result.Status == MapLocationFinderStatus.Success)
                    {
                        results = false;

                        foreach (var loc in result.Locations)
                        {
                            System.Diagnostics.Debug.WriteLine(loc.DisplayName);
                        }

                        // Only results with the country code DEU are used; if none match, the
                        // coordinates are set to (0, 0), which IsLocationValid treats as
                        // unresolved, while LocationCalculated is still set to true.
                        var firstLocation = result.Locations
                            .Where(x => x.Address.CountryCode == "DEU")
                            .FirstOrDefault();

                        var geoposition = firstLocation?.Point?.Position;
                        // The null-coalescing writes 0 when nothing was found, so the old
                        // coordinates are always overwritten on success.
                        location.Longitude = geoposition?.Longitude ?? 0;
                        location.Latitude = geoposition?.Latitude ?? 0;
                        location.LocationCalculated = true;
                    }
                    else
                    {
                        // These three statuses mark the location as calculated so it is not
                        // geocoded again; other statuses leave it uncalculated.
                        location.LocationCalculated = result.Status == MapLocationFinderStatus.BadLocation ||
                                                      result.Status == MapLocationFinderStatus.IndexFailure ||
                                                      result.Status == MapLocationFinderStatus.UnknownError;
                        Logger.Log($"LocationError={result.Status.ToString()}", Severity.Error);
                        results = false;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc.Message, Severity.Error);
                Logger.Log(exc.StackTrace, Severity.Error);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the loading line is always
                // removed and LocationCalculated always fires, even with (0, 0) coordinates.
                RemoveLoadingText($"Adresse {address} wird berechnet...");
                LocationCalculated?.Invoke(location, EventArgs.Empty);
            }

            return location;
        }

        /// <summary>
        /// Resolves all locations not yet marked calculated in one service call, falling back to
        /// MapLocationFinder per address for results outside Germany; it returns only the locations
        /// that ended up valid.
        /// </summary>
        private async Task<List<Location>> CalcLocationsByPrinonor()
        {
            if (Locations == null)
            {
                Logger.Log("Locations == null");
                return null;
            }

            // Only unmarked locations are sent; locations already marked calculated are handled
            // later through the per-location path.
            var validLocations = Locations.Where(item => !item.LocationCalculated).ToList();
            var notCalcedLocations = new List<Location>();
            var addresses = new List<string>();
            AddLoadingText("Adressen werden berechnet...");
            foreach (var location in validLocations)
            {
                var address = GetAddressString(location);
                if (!string.IsNullOrWhiteSpace(address))
                {
                    addresses.Add(address);
                    notCalcedLocations.Add(location); // in gleicher Reihenfolge wie addresses
                }
            }

            // The synchronization service is resolved from the MvvmCross container at call time.
            var syncService = Mvx.IoCProvider.Resolve<ISynchronizationService>();
            var restLocations = await syncService.GetLocations(addresses);

            if (restLocations == null)
            {
                Logger.Log("restLocations == null");
                return null;
            }

            var calcedLocations = new List<Location>();

            // A count mismatch means results cannot be matched to inputs by position, so nothing
            // is taken from this batch; the empty list sends every location to the per-location
            // path.
            if (restLocations.Count != notCalcedLocations.Count)
            {
                Logger.Log("Die Rückgabe stimmt nicht mit den gesendeten Datenüberein.");
                return calcedLocations;
            }

            // die Reihenfolge von Location und RestLocation muss identisch sein
            for (var i = 0; i < restLocations.Count; i++)
            {
                // Results are matched by index, which relies on addresses and notCalcedLocations
                // having been filled together.
                var restLocation = restLocations[i];
                var location = notCalcedLocations[i];
                // A null entry leaves its location out of the result, so it is geocoded later on
                // its own.
                if (restLocation == null)
                {
                    Logger.Log($"restLocation={location.StreetWithNumber} == null");
                    continue;
                }

                // Only results whose country contains Germany use the service coordinates; any
                // other result is geocoded again from the same address.
                if (restLocation.Country.Contains("Germany"))
                {
                    // Coordinates are parsed with the invariant culture, so a dot is the decimal
                    // separator whatever the device culture; a value that does not parse leaves
                    // the location uncalculated and out of the result.
                    if (!double.TryParse(restLocation.Latitude, NumberStyles.Any, CultureInfo.InvariantCulture,
                        out var lat))
                    {
                        Logger.Log($"Lat={restLocation.Latitude} konnte nicht nach double geparst werden.");
                        location.LocationCalculated = false;
                        continue;
                    }

                    if (!double.TryParse(restLocation.Longitude, NumberStyles.Any, CultureInfo.InvariantCulture,
                        out var lon))
                    {
                        Logger.Log($"Lon={restLocation.Longitude} konnte nicht nach double geparst werden.");
                        location.LocationCalculated = false;
                        continue;
                    }

                    location.Latitude = lat;
                    location.Longitude = lon;
                }
                else
                {
                    // addresses[i] is the string built for this same location, since both lists
                    // were filled in the same order.
                    location = await CalcLocationByBing(address: addresses[i], location);
                }

                // Locations still at (0, 0) are skipped and keep their old LocationCalculated
                // value.
                if (!IsLocationValid(location))
                {
                    continue;
                }

                location.LocationCalculated = true; // Str.+Nr. gefunden
                calcedLocations.Add(location);
                LocationCalculated?.Invoke(location, EventArgs.Empty);
            }

            RemoveLoadingText("Adressen werden berechnet...");
            return calcedLocations;
        }

        /// <summary>
        /// Builds "street, postal city", or "postal city" without a street; with a null postal code
        /// and city "Town" the result is " Town", with a leading space.
        /// </summary>
        private string GetAddressString(Location location)
        {
            // Returns null only when both city and postal code are missing; the batch step skips
            // such locations because of this.
            if (location == null || (location.City == null && location.PostalCode == null)) return null;
            var cityAddress = location.PostalCode + " " + location.City;
            var address = string.IsNullOrWhiteSpace(location.StreetWithNumber)
                ? cityAddress
                : location.StreetWithNumber + ", " + cityAddress;

            return address;
        }

        /// <summary>
        /// Geocodes one address through the synchronization service and returns the updated
        /// location, or null so that CalculateLocation falls back to MapLocationFinder.
        /// </summary>
        private async Task<Location> CalcLocationByPrinonor(string address, Location location)
        {
            var valid = true;
            try
            {
                if (location == null)
                {
                    Logger.Log($"Zur Adresse {address} konnte keine Location ermittelt werden.");
                    return null;
                }

                AddLoadingText($"Adresse {address} wird berechnet...");

                var syncService = Mvx.IoCProvider.Resolve<ISynchronizationService>();
                var restLocation = await syncService.GetLocation(address);
                if (restLocation == null)
                {
                    return null;
                }

                // AllowDecimalPoint alone does not accept a sign or surrounding whitespace; such
                // input makes Parse throw, which the catch turns into a null result.
                location.Latitude = double.Parse(restLocation.Latitude, NumberStyles.AllowDecimalPoint,
                    new CultureInfo("en")); // Punkt als Dezimaltrenner und nicht das Komma
                location.Longitude = double.Parse(restLocation.Longitude, NumberStyles.AllowDecimalPoint,
                    new CultureInfo("en")); // Punkt als Dezimaltrenner und nicht das Komma
                valid = IsLocationValid(location);
                // A result of (0, 0) is marked uncalculated and returned as null, which also sends
                // it to the fallback.
                location.LocationCalculated = valid;
            }
            catch (Exception exc)
            {
                Logger.Log(exc.Message, Severity.Error);
                Logger.Log(exc.Message);
                valid = false;
            }
            finally
            {
                RemoveLoadingText($"Adresse {address} wird berechnet...");
                if (valid)
                {
                    LocationCalculated?.Invoke(location, EventArgs.Empty);
                }
            }

            // The passed location has been changed in place even when null is returned, for
            // example when it parsed to (0, 0).
            return valid ? location : null;
        }

        /// <summary>
        /// Tries the synchronization service first and MapLocationFinder second; both write into
        /// the same location object.
        /// </summary>
        private async Task<Location> CalculateLocation(string address, Location location)
        {
            var resultLocation = await CalcLocationByPrinonor(address, location);
            return resultLocation ?? await CalcLocationByBing(address, location);
        }

        /// <summary>
        /// Draws the computed route on the map, but only when the route has valid start and end
        /// points and has connections.
        /// </summary>
        private void DrawRoute(CustomMapRouteResult result)
        {
            if (result == null)
            {
                Logger.Log("result == null");
                return;
            }

            var route = result.Route;
            var mapRoute = result.MapRoute;
            // Start and end must both be present and not at (0, 0); a missing or failed route ends
            // here without drawing.
            if (route?.StartLocation == null || route.EndLocation == null ||
                !IsLocationValid(route.StartLocation) || !IsLocationValid(route.EndLocation))
            {
                return;
            }

            if (route.Connections == null)
            {
                Logger.Log(
                    $"Route={route.Id}; StartId={route.StartLocationId}; EndId={route.EndLocationId}; Connections == null");
                return;
            }

            // The route colour comes from an app resource; if it is missing or not a Color, a
            // fixed fallback colour is used.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue("PrineroRedBase", out var objColor);
            var color = objColor as Color? ?? Color.FromArgb(255, 200, 50, 40);

            // Routenansicht
            MapRouteView routeView = new MapRouteView(mapRoute)
            {
                RouteColor = color,
                OutlineColor = Colors.Black
            };

            BingMap.Routes.Add(routeView);
        }

        /// <summary>
        /// Computes the route over the given locations, or over _saveLocations when none are given,
        /// and returns a list with at most one route.
        /// </summary>
        public async Task<List<Route>> CalcAndDrawRoute(List<Location> locations = null, bool draw = true)
        {
            // When falling back to _saveLocations, the user-address insertion below changes that
            // shared list.
            locations ??= _saveLocations;
            // The bound Routes property works as a switch here: while it is null, no route is
            // computed.
            if (Routes == null)
            {
                Logger.Log("Route == null", Severity.Warn);
                return new List<Route>();
            }

            if (locations == null)
            {
                Logger.Log("locations == null");
                return new List<Route>();
            }

            var buttonText = "Route wird berechnet...";
            AddLoadingText(buttonText);

            // Old route lines are removed before the new calculation, so a failed calculation
            // leaves no route on the map.
            BingMap.Routes.Clear();

            var allConnections = new List<Route>();

            // Adds the user's address at the start and end of the list, so the route begins and
            // ends there.
            await InsertUserAdress(locations);

            var routeResult = await CalculateRouteForAllLocations(locations);
            var route = routeResult?.Route;
            // Stored even when null, so ZoomToLocation only uses the bounds of the latest route.
            _activeRoute = routeResult?.MapRoute;

            RemoveLoadingText(buttonText);

            if (route != null)
            {
                // With draw set to false, the route is computed and returned but not shown.
                if (draw) DrawRoute(routeResult);

                allConnections.Add(route);
            }

            return allConnections;
        }


        /// <summary>
        /// Route über alle Locations berechnen.
        /// </summary>
        /// <returns></returns>
        private async Task<CustomMapRouteResult> CalculateRouteForAllLocations(List<Location> locations)
        {
            // An empty list gives a null result, which CalcAndDrawRoute treats as no route.
            if (locations == null || !locations.Any())
            {
                Logger.Log("locations leer");
                return null;
            }

            // After InsertUserAdress, the first and last entries are both the user's address, so
            // the route starts and ends at the same point.
            var startLocation = locations.FirstOrDefault();
            var endLocation = locations.LastOrDefault();
            var route = new Route
            {
                RouteOption = RouteOption,
                StartLocation = startLocation,
                StartLocationId = startLocation.Id,
                EndLocation = endLocation,
                EndLocationId = endLocation.Id
            };
            // Only calculated, valid locations become waypoints; the start and end recorded on the
            // Route are still taken from the unfiltered list.
            var points = new List<Geopoint>();
            foreach (var location in locations)
            {
                if (location.LocationCalculated && IsLocationValid(location))
                {
                    points.Add(GetGeopoint(location));
                }
            }

            // Only AvoidHighway changes the request; any other option requests a route without
            // restrictions.
            var avoidRoutes =
                RouteOption == RouteOption.AvoidHighway
                    ? MapRouteRestrictions.Highways
                    : MapRouteRestrictions.None;

            // Waypoints are visited in list order, and the route is optimized for driving time.
            MapRouteFinderResult routeResult = await MapRouteFinder.GetDrivingRouteFromWaypointsAsync(points,
                MapRouteOptimization.Time, avoidRoutes);
            if (routeResult != null && routeResult.Status == MapRouteFinderStatus.Success)
            {
                // Every point of the route path becomes one connection, all tagged with the same
                // start and end location IDs.
                if (routeResult.Route?.Path?.Positions != null)
                {
                    var coordinates = routeResult.Route.Path.Positions;
                    route.Connections = new List<LocationConnection>();
                    foreach (var coordinate in coordinates)
                    {
                        route.Connections.Add(new LocationConnection
                        {
                            RouteOption = RouteOption,
                            Latitude = coordinate.Latitude,
                            Longitude = coordinate.Longitude,
                            FirstLocationId = startLocation.Id,
                            SecondLocationId = endLocation.Id
                        });
                    }
                }
                else
                {
                    Logger.Log(
                        $"start=[{startLocation.Latitude},{startLocation.Longitude}]; end=[{endLocation.Latitude},{endLocation.Longitude}]: Errechnete Koordinaten == null");
                }
            }
            else
            {
                Logger.Log($"StartId={startLocation.Id} EndId={endLocation.Id} Response={routeResult?.Status.ToString()}");
            }

            // Always returns a result object, even on failure; then MapRoute is null and
            // Connections stays null, which DrawRoute checks.
            return new CustomMapRouteResult(routeResult?.Route, route);
        }


        /// <summary>
        /// Fügt die Adresse des Benutzers als Start- und Endpunkt in die Locations ein.
        /// </summary>
        /// <returns></returns>
        private async Task InsertUserAdress(List<Location> locations = null)
        {
            // With no list given, the user's address is inserted into _saveLocations itself.
            locations ??= _saveLocations;

            if (UserAddress == null)
            {
                Logger.Log(
                    "Property UserAddress und UserAddressChanged in xaml und ViewModel setzen!");
                return;
            }

            // The user's Location object is used by reference, so geocoding below writes into
            // UserAddress.Location directly.
            var result = UserAddress.Location;
            var geoPoint = GetGeopoint(result);
            // Geocoding only happens when the coordinates are (0, 0) and the location is not
            // already marked calculated, and UserLocationUpdated is then executed to pass the new
            // coordinates back.
            if (!IsLocationValid(geoPoint) && !result.LocationCalculated)
            {
                var address = result.StreetWithNumber + ", " + result.PostalCode + " " + result.City;
                result = await CalculateLocation(address, result);
                geoPoint = GetGeopoint(result);

                // UserAdress wurde neu berechnet, Geocordinaten im ViewModel speichern.
                UserLocationUpdated?.Execute(UserAddress.Location);
            }

            // If the user's address could not be placed, nothing is inserted and the route runs
            // from the first to the last tour location.
            if (IsLocationValid(geoPoint) && result.LocationCalculated)
            {
                // The title AD cannot be parsed as a number, so tapping this pin does not execute
                // PinTapped.
                var mapIcon = new MapIcon {Title = "AD", Location = geoPoint};
                BingMap.MapElements.Add(mapIcon);
                _locations?.Add(result);

                // Adresse in Location Liste einfügen und in route einfügen
                locations.Insert(0, result);
                // The same object is added at both ends of the list, so it appears twice in it.
                locations.Add(result);
            }
        }

        /// <summary>
        /// Returns the smallest box around all the given coordinates, including (0, 0) entries;
        /// null for a null or empty list.
        /// </summary>
        private GeoboundingBox GetArea(List<Location> locations)
        {
            if (locations == null || !locations.Any()) return null;

            var positions = new List<BasicGeoposition>();
            foreach (var location in locations)
            {
                positions.Add(new BasicGeoposition {Latitude = location.Latitude, Longitude = location.Longitude});
            }

            return GeoboundingBox.TryCompute(positions);
        }
        
        /// <summary>
        /// A null location fits the view to the whole tour; otherwise it zooms to the stored copy
        /// with the same Id, or to the given coordinates.
        /// </summary>
        public async Task ZoomToLocation(Location location)
        {
            // Matching is by Id among stored entries that have one, because the stored copy may
            // hold coordinates the given object lacks.
            var calculatedLocation = location != null
                ? _saveLocations
                    .Where(item => item != null && item.Id.HasValue)
                    .FirstOrDefault(item => item.Id == location.Id)
                : null;

            // _saveLocations is used first; _locations is only tried when the first gives no area.
            var area = GetArea(_saveLocations) ?? GetArea(_locations);
            // Besides a null location, the area view is also used when both the given location and
            // its stored copy are at (0, 0).
            if (area != null && (location == null ||
                                 (!IsLocationValid(location) && calculatedLocation != null &&
                                  !IsLocationValid(calculatedLocation))))
            {
                // A computed route's bounding box takes precedence, so the whole route line is in
                // view, not only the pins.
                area = _activeRoute != null ? _activeRoute.BoundingBox : area;
                var tries = 0;
                var success = false;
                // TrySetViewBoundsAsync can return false; the call is repeated until it succeeds
                // or the attempt limit is reached.
                while (!success && tries < 10000)
                {
                    tries++;
                    success = await BingMap.TrySetViewBoundsAsync(area, null, MapAnimationKind.None);
                }

                return;
            }

            if (calculatedLocation == null && location == null)
            {
                Logger.Log("calculatedLocation == null && location == null");
                return;
            }

            // Prefers the stored coordinates; falls back to the given location when no stored
            // entry has the same Id.
            var latitude = calculatedLocation?.Latitude ?? location.Latitude;
            var longitude = calculatedLocation?.Longitude ?? location.Longitude;
            var point = GetGeopoint(new Location {Latitude = latitude, Longitude = longitude});
            // Zooms to the point at level 17 without animation.
            await BingMap.TrySetViewAsync(point, 17, null, null, MapAnimationKind.None);
        }

        /// <summary>
        /// Shows the mask and appends the message on its own line; a message already shown is not
        /// added twice, and nothing is added after a cancel.
        /// </summary>
        private void AddLoadingText(string value)
        {
            LoadingMask.Visibility = Visibility.Visible;
            var text = "\n" + value;
            // The check includes the leading newline, so the same message is only shown once at a
            // time.
            if (!LoadingMask.LoadingText.Contains(text) && !_cancelTokenSource.IsCancellationRequested)
            {
                LoadingMask.LoadingText += text;
            }
        }

        /// <summary>
        /// Removes one message line; a blank value or a cancelled run clears the whole text
        /// instead.
        /// </summary>
        private void RemoveLoadingText(string value)
        {
            // After a cancel, any removal wipes all text so no progress message is left over.
            if (string.IsNullOrWhiteSpace(value) || _cancelTokenSource.IsCancellationRequested)
            {
                LoadingMask.LoadingText = "";
            }
            else
            {
                var text = "\n" + value;
                // Replace removes every copy of the line; AddLoadingText keeps it to one copy.
                LoadingMask.LoadingText = LoadingMask.LoadingText.Replace(text, "");
            }
        }

        /// <summary>
        /// Forwards a click on a map element to OnPinTapped, so clicks and taps share one path.
        /// </summary>
        private void BingMap_OnMapElementClick(Windows.UI.Xaml.Controls.Maps.MapControl sender,
            MapElementClickEventArgs args)
        {
            // Only the first element under the click is used; anything that is not a MapIcon is
            // ignored.
            var pin = args.MapElements?[0] as MapIcon;
            if (pin == null) return;

            OnPinTapped(pin, null);
        }

        #endregion
    }
}

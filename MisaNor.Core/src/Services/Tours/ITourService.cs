using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Tours;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace MisaNor.Core.Services.Tours
{
    /// <summary>
    /// Tour, customer and route handling; a null user means the correct current user.
    /// </summary>
    public interface ITourService
    {
        /// <summary>
        /// Null when no tour is set as current.
        /// </summary>
        Task<Tour> GetCurrentTour(User user = null);

        /// <summary>
        /// onlyMyTours narrows the result to the user's own tours even when wider read rights
        /// exist.
        /// </summary>
        Task<List<Tour>> GetAllTours(User user = null, bool onlyMyTours = false);

        /// <summary>
        /// Same tours wrapped for binding in views.
        /// </summary>
        Task<ObservableCollection<TourWrapper>> GetAllTourWrapper(User user = null);

        /// <summary>
        /// Customers of the tour in tour order.
        /// </summary>
        Task<List<CustomerTourWrapper>> GetTourCustomers(Tour tour, User user = null);

        /// <summary>
        /// vm is passed through to the templates for binding.
        /// </summary>
        Task<ObservableCollection<CustomerTourTemplate>> GetCustomerTourTemplates(Tour tour, object vm);

        /// <summary>
        /// Locations of the customers in the tour.
        /// </summary>
        Task<List<Location>> GetTourLocations(Tour tour);

        /// <summary>
        /// Gets a tour by id
        /// </summary>
        Task<Tour> GetTourById(int? id);

        /// <summary>
        /// Looks a tour up by its textual identifier rather than its id.
        /// </summary>
        Task<Tour> GetTourByIdentifier(string identifier);

        /// <summary>
        /// Gets the list of plain routes (no tour information are serialized into route)
        /// </summary>
        Task<List<Route>> GetRoutesByTour(Tour tour, RouteOption option);

        /// <summary>
        /// Gets the list of plain routes (no tour information are serialized into route)
        /// </summary>
        Task<List<Route>> GetRoutesByTravelReport(TravelReport travelReport, RouteOption option);

        /// <summary>
        /// False if no tour could be set for the id.
        /// </summary>
        Task<bool> SetCurrentTour(int? id, User user = null);

        /// <summary>
        /// True when the tour has no customers.
        /// </summary>
        Task<bool> TourIsEmpty(Tour tour);

        /// <summary>
        /// Allocations of the tour that are still valid.
        /// </summary>
        Task<List<TourAllocation>> GetValidAllocations(Tour tour);

        /// <summary>
        /// Derzeit sollen Allocations nicht aufgeräumt werden. Obsolete kann entfernt werden, wenn die Funktion explizit gewünscht wird
        /// </summary>
        [Obsolete("Derzeit sollen Allocations nicht aufgeräumt werden. Obsolete kann entfernt werden, wenn die Funktion explizit gewünscht wird")]
        Task<int> CleanUpInvalidAllocations(Tour tour);

        /// <summary>
        /// Erzeugt eine neue Tour
        /// </summary>
        Task<Tour> CreateNewTour(string identifier, string description, User user);
        /// <summary>
        /// True if the tour was removed.
        /// </summary>
        Task<bool> DeleteTour(Tour tour);
        /// <summary>
        /// Persists changes to an existing tour.
        /// </summary>
        Task UpdateTour(Tour tour);

        /// <summary>
        /// Adds a customer to a tour (if it is not already in this tour)
        /// </summary>
        Task<bool> AddCustomerToTour(Tour tour, Customer customer);

        /// <summary>
        /// Removes a customer from tour
        /// </summary>
        Task<bool> RemoveCustomerFromTour(Tour tour, Customer customer);

        /// <summary>
        /// Saves the routes and removes the old ones
        /// </summary>
        Task SaveRoutes(int? tour, List<Route> routes);

        /// <summary>
        /// Saves the routes and removes the old ones
        /// </summary>
        Task SaveRoutesForTravelReport(int? travelReport, List<Route> routes);


        /// <summary>
        /// Removes all routes who got a location
        /// </summary>
        Task RemoveAllRoutesByLocation(Location location);

        /// <summary>
        /// Stores the order of customersInTour as the new tour sequence.
        /// </summary>
        Task ReorderTour(Tour tour, List<CustomerTourWrapper> customersInTour);
    }
}

using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Reports
{
    /// <summary>
    /// Contract for daily travel reports, their cars and mileage, receipts, and the dates on which
    /// reports may be created.
    /// </summary>
    public interface ITravelReportService
    {
        /// <summary>
        /// Eigenschaft für die noch nicht gespeicherte TravelReport
        /// </summary>
        TravelReport PendingReport { get; set; }

        Task<bool> CheckDateForTravelReport(DateTime date);

        Task<bool> CheckDateForSingleReport(DateTime date);

        /// <summary>
        /// Gibt einen TravelReport auf die Id passend zurück
        /// </summary>
        /// <param name="id">Id des TraveLReports</param>
        Task<TravelReport> GetTravelReportById(int? id, User user = null, bool withChildren = true);

        /// <summary>
        /// Returns all existing TravelReports that are ready for synchronization
        /// </summary>
        /// <returns>All TravelReport that are ready for synchronization</returns>
        Task<List<TravelReport>> GetAllReportsToSync();

        [Obsolete("Method is very slow. Use GetTravelReport(DateTime) instead!")]
        Task<TravelReport> GetTravelReportByDate(DateTime date, User user, bool onlyMyData = false, List<TravelReport> travelReports = null);

        Task SaveOutOfBandTravelReport(TravelReport report);

        /// <summary>
        /// Speichert den übergebenen TravelReport.
        /// </summary>
        /// <param name="report">›TravelReport</param>
        /// <param name="close">›Bestimmt, ob der TravelReport geschlossen wird (also beim Speichern eines TravelReports)</param>
        Task<TravelReport> SaveTravelReport(TravelReport report, bool close = true);

        /// <summary>
        /// Retrieves all TravelReports for the given MonthlyReport with the given Id
        /// </summary>
        /// <param name="monthId">The id of the MonthlyReport for which to retrieve TravelReports</param>
        /// <returns>A list of TravelReports that belong to the MonthlyReport with the given id</returns>
        Task<List<TravelReport>> GetTravelReportsByMonthId(int? monthId, User user = null);

        Task<TravelReport> GetLastTravelReport(User user = null, bool onlyMyData = false);

        Task<TravelReport> GetLastTravelReportOfState(SynchronizationStatus state, User user = null, bool onlyMyData = false, bool withChildren = true);

        Task<TravelReport> GetFirstTravelReportOfState(SynchronizationStatus state, User user = null, bool onlyMyData = false, bool withChildren = true);

        /// <summary>
        /// A null state returns reports of every synchronization state.
        /// </summary>
        Task<List<TravelReport>> GetAllTravelReports(User user = null, bool onlyMyData = false, SynchronizationStatus? state = null, Expression<Func<TravelReport, bool>> func = null, bool withChildren = true);

        /// <summary>
        /// Overload of CheckDateForTravelReport that returns details in event args instead of a
        /// bool.
        /// </summary>
        Task<TravelReportEventArgs> CheckDateForTravelReport(DateTime date, User user = null, bool onlyMyData = false);

        Task<DateTime> GetFirstDateOfPossibleTravelReport(User user = null, bool onlyMyData = false);

        /// <summary>
        /// Picks the earliest date among validDates on which a travel report can be created.
        /// </summary>
        Task<DateTime> GetFirstPossibleDateForTravelReport(List<DateTime> validDates, User user, bool onlyMyData = false);

        [Obsolete("Method is very slow. Use GetTravelReport(SingleReport) instead!")]
        Task<TravelReport> GetTravelReportForSingleReport(SingleReport singleReport);

        Task<TravelReport> GetTravelReport(SingleReport singleReport);

        Task<TravelReport> GetTravelReport(DateTime date, User user, bool onlyMyData = false);

        Task<List<ReceiptType>> GetAllReceiptTypes();

        Task<List<TravelSegment>> GetTravelSegmentsByDate(DateTime date, User user = null);

        Task<List<TravelReportCar>> GetTravelReportCarsByDate(DateTime date, User user = null);

        Task<List<Receipt>> GetAllReceiptsByDate(DateTime date, User user = null);

        Task<bool> CheckIfFollowingTravelReportsExist(TravelReport report);

        /// <summary>
        /// Compares the report's cars with the new list and returns the kilometre difference.
        /// </summary>
        Task<int> CheckAndEditKilometres(TravelReport report, List<TravelReportCar> newCars);

        /// <summary>
        /// Returns the dates whose travel reports were affected by the adjustment.
        /// </summary>
        Task<List<DateTime>> AdjustKilometressFromStart(List<Mileage> mileages);

        /// <summary>
        /// Shifts the car's kilometre readings by the given difference, which may be negative.
        /// </summary>
        Task AdjustKilometresForCar(TravelReportCar car, int difference);

        Task<List<TravelReportCar>> GetRentedCars();

        /// <summary>
        /// Call before DeleteTravelReport; following reports may depend on this report's mileage.
        /// </summary>
        Task<bool> CanDeleteTravelReport(TravelReport report);

        Task<bool> DeleteTravelReport(TravelReport report);

        Task<int> GetStartKilometresForCar();

        Task<List<DateTime>> GetValidDatesForSingleReports(string userId = null);

        Task LoadCreatingUserForTravelReports(List<TravelReport> allReports);
    }
}

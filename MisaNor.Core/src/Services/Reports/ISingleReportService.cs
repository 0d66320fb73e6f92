/*
 * Declares the handling of single reports: a settable CurrentReport, saving, deleting and
 * reordering, and queries by type, date or user. It also covers out-of-band reports, attaching
 * reports to travel reports, and contact and interest reports. Most queries take an optional User
 * that defaults to null. Report ids are nullable ints, and SaveReport returns one.
 */
using MisaNor.Core.Models;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Reports;
using MisaNor.Core.Wrapper.Reports.Management;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Reports
{
    public interface ISingleReportService
    {
        ISingleReport CurrentReport { get; set; }

        /// <summary>
        /// Marked obsolete. Its note asks whether the method is still needed, since SingleReport is
        /// said to cover the same work.
        /// </summary>
        [Obsolete("Wird diese Methode wirklich benötigt? Kann eigentlich alles über SingleReport gemacht werden. Wenn die Methode benötigt wird, dann obsolte entfernen")]
        Task SetCurrentReport<T>(int? id) where T : SingleReport, new();

        Task<bool> SaveCustomerContactDateAndAdjustOrder<T>() where T : SingleReport;

        Task<int?> SaveReport(SingleReport report, bool ignoreDate = false);

        /// <summary>
        /// Three reorder overloads take a wrapper collection, a report list or a date. Each has an
        /// optional user and returns success as a bool.
        /// </summary>
        Task<bool> ReorderSingleReportWrappers(ObservableCollection<SingleReportWrapper> wrappers, User user = null);

        Task<bool> ReorderSingleReport(List<SingleReport> reports, User user = null);

        Task<bool> ReorderSingleReport(DateTime date, User user = null);

        Task DeleteReport(SingleReport report, User user = null);

        Task<ISingleReport> GetReportById<T>(int? id) where T : SingleReport, new();

        /// <summary>
        /// func is an expression tree over T rather than a delegate, and it defaults to null.
        /// withChildren defaults to true.
        /// </summary>
        Task<IEnumerable<T>> GetAllReportsByType<T>(User user = null, bool onlyMyData = false, Expression<Func<T, bool>> func = null, bool withChildren = true) where T : SingleReport, new();

        /// <summary>
        /// The defaults differ: filterSendInOtherReports is false here but true in
        /// GetSingleReportsByDate.
        /// </summary>
        Task<IEnumerable<SingleReport>> GetAllReportsByDate(DateTime date, User user = null, bool filterSendInOtherReports = false);

        Task<ObservableCollection<SingleReportWrapper>> GetSingleReportsByDate(DateTime date, User user = null, bool filterInterestReports = false, bool filterSendInOtherReports = true);

        Task<bool> DoAttachableOutOfBandSingleReportsExist(DateTime date, bool travelreportSynced = false, User user = null);

        Task<IEnumerable<SingleReport>> GetAttachableOutOfBandSingleReports(DateTime date, bool travelreportSynced = false, User user = null, bool withChildren = true);

        Task<int> GetAmountOfSingleReportsforDate(DateTime dt, User user = null);

        Task<List<DateTime>> GetValidTravelReportDates(User currentUser = null);

        Task ConvertInterestReports(InterestedPerson interestedPerson, Customer customer);

        Task<CustomerContactReport> GetContactReportForOrder(string orderId);

        Task<ObservableCollection<SingleReportWrapper>> GetAttachableSingleReportsForTravelReport(TravelReport travelReport);

        Task<IEnumerable<SingleReport>> GetOutOfBandsSingleReportsWithSendDate(DateTime date);

        Task<IEnumerable<SingleReport>> GetOutOfBandsSingleReportsWithoutSendDate();

        Task<IEnumerable<SingleReport>> GetUnattachedSingleReportsInBand(DateTime date, User user = null);

        Task<IEnumerable<SingleReport>> GetAllSingleReports(User user = null);

        /// <summary>
        /// Both travel report arguments are optional and default to null.
        /// </summary>
        Task UpdateOutOfBandState(SingleReport report, TravelReport optionalFirstInsertedTravelReport = null, TravelReport optionalLastOkTravelReport = null);

        Task<List<InterestReport>> GetInterestReportsForInterestedPerson(string interestedPersonId);

        /// <summary>
        /// customer defaults to null, and all three Show flags default to true.
        /// </summary>
        Task<ObservableCollection<ContactReportManagementTemplate>> GetContactReportTemplates(DateTime from, DateTime to, Customer customer = null, bool ShowCustomerContactReports = true, bool ShowInterestedPersonReports = true, bool ShowInternalContactReports = true);
    }
}

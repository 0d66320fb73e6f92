/*
 * Declares the holiday-request workflow: a settable PendingRequest with an asynchronous refresh,
 * and loading requests or wrappers, optionally for one user. It also covers creating, accepting,
 * declining, cancelling and deleting requests, validating them, and creating, locating, sending,
 * fetching and deleting their PDFs. Create, accept and decline are synchronous bool calls, while
 * the other operations return tasks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.Core.Wrapper.Holidays;

namespace MisaNor.Core.Services.Holidays
{
    public interface IHolidayService
    {
        HolidayRequest PendingRequest { get; set; }
        Task<HolidayRequest> UpdatePendingRequest();

        Task<List<HolidayRequest>> GetAllHolidayRequests(User user = null);

        Task<List<HolidayRequestWrapper>> GetAllHolidayRequestWrappers(User user = null);

        Task<HolidayRequest> GetHolidayRequest(int? id, User user = null);

        bool CreateHolidayRequest(HolidayRequestWrapper requestWrapper);

        Task<bool> DecideCancellation(HolidayRequest request, HolidayRequestState state, string reason);

        Task<bool> DeleteRequest(HolidayRequest request, string reason);

        bool AcceptRequest(HolidayRequest request);

        /// <summary>
        /// reason is optional here, whereas DeleteRequest and DecideCancellation require one.
        /// </summary>
        bool DeclineRequest(HolidayRequest request, string reason = null);

        Task<string> GetHolidayPdfPath(HolidayRequest request);

        Task<string> CreateHolidayPdf(HolidayRequestWrapper requestWrapper);

        Task<bool> DeleteHolidayPdf(HolidayRequest request);

        /// <summary>
        /// ValidateRequest returns a list of strings, while ValidateRangeOfRequest returns only a
        /// bool.
        /// </summary>
        Task<List<string>> ValidateRequest(HolidayRequestWrapper requestWrapper);

        Task<bool> ValidateRangeOfRequest(HolidayRequestWrapper requestWrapper);

        Task<HolidayRequestWrapper> GetRequestWrapper(HolidayRequest request);

        ObservableCollection<HolidayKindWrapper> GetHolidayKindWrappers(HolidayRequest request,
            BaseHolidayRequestViewModel viewModel);

        Task CheckNonSendedPdfs();

        Task CheckNonDownloadedPdfs();

        Task<bool> SendPdf(HolidayRequest request);

        Task<bool> GetPdf(HolidayRequest request);
    }
}

/*
 * Classifies a holiday request for display relative to the current user, and decides whether it
 * may be cancelled. An undecided cancellation takes precedence over the request's own state.
 * Otherwise ownership separates requests the user is waiting on from ones the user must decide, by
 * comparing the user's DistrictId with the request's UserId.
 */
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Extensions.Models.Holidays
{
    public static class HolidayRequestExtensions
    {
        public static IndicationFlavor? GetFlavor(this HolidayRequest request, User user, bool onlyOpenRequest = false)
        {
            if (user == null)
            {
                Logger.Log($"User == null", Severity.Error);
                return null;
            }
            if (request.Cancellation?.Status == HolidayRequestState.Undecided)
            {
                return IndicationFlavor.PendingHolidayRequest;
            }
            
            // With onlyOpenRequest the request state is ignored and only ownership decides: own
            // district gives PendingHolidayRequest, others HasToDecideHolidayRequest.
            if (onlyOpenRequest)
            {
                return user.DistrictId == request.UserId ? IndicationFlavor.PendingHolidayRequest : IndicationFlavor.HasToDecideHolidayRequest;
            }
            
            // Open states split by ownership as above. The final states all map to
            // DecidedHolidayRequest, and any state not listed gives null.
            switch (request.RequestState)
            {
                case HolidayRequestState.NotTransfered:
                case HolidayRequestState.Transfered:
                case HolidayRequestState.Undecided:
                    return user.DistrictId == request.UserId ? IndicationFlavor.PendingHolidayRequest : IndicationFlavor.HasToDecideHolidayRequest;
                case HolidayRequestState.Accepted:
                case HolidayRequestState.Rejected:
                case HolidayRequestState.Cancelled:
                    return IndicationFlavor.DecidedHolidayRequest;
                default:
                    return null;
            }
        }

        public static bool CanCancel(this HolidayRequest request)
        {
            // A request that is still only inserted locally, or one already accepted, can be
            // cancelled.
            return request.SyncStatus == SynchronizationStatus.Inserted || request.RequestState == HolidayRequestState.Accepted;
        } 
    }
}

/*
 * Translates holiday request states to German display text or to backend status codes and back, as
 * extension methods.
 */
namespace MisaNor.Core.Models.Holidays
{
    public static class HolidayRequestStateHelper
    {
        public static string RequestToString(this HolidayRequestState state, bool backend = false)
        {
            // In backend mode NotTransfered, Transfered and Undecided all become "undecided", so a
            // round trip through StringToRequest yields Undecided for each. An unlisted state
            // falls back to the rejected text.
            switch (state)
            {
                case HolidayRequestState.NotTransfered:
                    return backend ? "undecided" : "nicht übertragen";
                case HolidayRequestState.Transfered:
                    return backend ? "undecided" : "übertragen";
                case HolidayRequestState.Undecided:
                    return backend ? "undecided" : "nicht entschieden";
                case HolidayRequestState.Accepted:
                    return backend ? "accepted" : "genehmigt";
                case HolidayRequestState.Rejected:
                    return backend ? "rejected" : "abgelehnt";
                case HolidayRequestState.Cancelled:
                    return backend ? "cancelled" : "storniert";
                default:
                    return backend ? "rejected" : "abgelehnt";
            }
        }
        public static HolidayRequestState StringToRequest(this string state)
        {
            // Accepts both the backend codes and the German texts, matched exactly and
            // case-sensitively. "undecided" maps to Undecided, and any other text, null included,
            // gives NotTransfered.
            switch (state)
            {
                case "nicht übertragen":
                    return HolidayRequestState.NotTransfered;
                case "übertragen":
                    return HolidayRequestState.Transfered;
                case "undecided":
                case "nicht entschieden":
                    return HolidayRequestState.Undecided;
                case "accepted":
                case "genehmigt":
                    return HolidayRequestState.Accepted;
                case "rejected":
                case "abgelehnt":
                    return HolidayRequestState.Rejected;
                case "cancelled":
                case "storniert":
                    return HolidayRequestState.Cancelled;

                default:
                    return HolidayRequestState.NotTransfered;
            }
        }
    }
}

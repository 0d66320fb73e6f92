/*
 * Lists the states of a holiday request: NotTransfered, Transfered, Undecided, Accepted, Rejected
 * and Cancelled.
 */
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Holidays
{
    public enum HolidayRequestState
    {
        NotTransfered,
        Transfered,
        Undecided,
        Accepted,
        Rejected,
        Cancelled
    }
}

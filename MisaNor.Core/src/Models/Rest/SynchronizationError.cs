/*
 * Result codes of a synchronization attempt, with Ok as the default value 0.
 */
namespace MisaNor.Core.Models.Rest
{
    public enum SynchronizationError
    {
        Ok,
        Unkown,
        Timeout,
        NoConnection,
        ApiError
    }
}

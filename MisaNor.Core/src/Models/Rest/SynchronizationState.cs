/*
 * States a synchronization run can be in, with Finished as the default value 0.
 */
namespace MisaNor.Core.Models.Rest
{
    public enum SynchronizationState
    {
        Finished,
        Processing,
        Failed,
        Cancelled,
        Reload,
        Unknown
    }
}

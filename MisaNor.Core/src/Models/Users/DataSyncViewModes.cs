/*
 * Choice between a Simple (0) and an Extended (1) data sync view.
 */
namespace MisaNor.Core.Models.Users
{
    public enum DataSyncViewModes
    {
        Simple = 0,
        Extended = 1
    }
}

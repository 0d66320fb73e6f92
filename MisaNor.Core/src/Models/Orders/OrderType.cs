/*
 * Tells whether an order was taken with a visit, without one, or is Unknown.
 */
namespace MisaNor.Core.Models.Orders
{
    public enum OrderType
    {
        OrderWithVisit,
        OrderWithoutVisit,
        Unknown
    }
}

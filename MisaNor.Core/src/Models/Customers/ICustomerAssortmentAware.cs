/*
 * Marks types that expose a read-only CustomerPartnerroleAssortment as their customer assortment.
 */
namespace MisaNor.Core.Models.Customers
{
    public interface ICustomerAssortmentAware
    {
        CustomerPartnerroleAssortment CustomerAssortment { get; }
    }
}

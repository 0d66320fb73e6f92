/*
 * Shortcuts that read one customer role from an object's customer assortment, returning null when
 * the assortment is null.
 */
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.Extensions.Models.Customers
{
    public static class CustomerAssortmentAwareExtensions
    {
        /// <summary>
        /// Only a null assortment is tolerated. The instance itself is dereferenced directly, so
        /// calling these on a null instance throws.
        /// </summary>
        public static Customer GetMainCustomer(this ICustomerAssortmentAware instance)
        {
            return instance.CustomerAssortment?.MainCustomer;
        }
        public static Customer GetPurchaser(this ICustomerAssortmentAware instance)
        {
            return instance.CustomerAssortment?.Purchaser;
        }
        public static Customer GetConsignee(this ICustomerAssortmentAware instance)
        {
            return instance.CustomerAssortment?.Consignee;
        }
        public static Customer GetInvoiceRecipient(this ICustomerAssortmentAware instance)
        {
            return instance.CustomerAssortment?.InvoiceRecipient;
        }
        public static Customer GetRegulator(this ICustomerAssortmentAware instance)
        {
            return instance.CustomerAssortment?.Regulator;
        }
    }
}

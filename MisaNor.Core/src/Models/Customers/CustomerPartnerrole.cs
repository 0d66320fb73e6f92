/*
 * Lists the partner roles a customer relationship can have. Each member carries a two-letter
 * string value through EnumStringValue, and an IdocConverter attribute that ties the same code
 * back to that member.
 */
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Customers
{
    public enum CustomerPartnerrole
    {
        [EnumStringValue("AG"), IdocConverter("AG", CustomerPartnerrole.Purchaser)]
        Purchaser,
        [EnumStringValue("WE"), IdocConverter("WE", CustomerPartnerrole.Consignee)]
        Consignee,
        [EnumStringValue("RE"), IdocConverter("RE", CustomerPartnerrole.InvoiceRecipient)]
        InvoiceRecipient,
        [EnumStringValue("RG"), IdocConverter("RG", CustomerPartnerrole.Regulator)]
        Regulator,
        [EnumStringValue("ZM"), IdocConverter("ZM", CustomerPartnerrole.Appropriate)]
        Appropriate,
        /// <summary>
        /// Unknown still gets a string value, but its IdocConverter is built from the enum member
        /// alone, with no IDoc code.
        /// </summary>
        [EnumStringValue("ZF"), IdocConverter(CustomerPartnerrole.Unknown)]
        Unknown
    }
}

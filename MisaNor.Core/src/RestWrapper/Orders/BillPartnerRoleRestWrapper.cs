/*
 * Pairs a partner role with a customer id. BillsRestWrapper.Migrate takes the CustomerId of the
 * first Purchaser entry as the bill's customer.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.Orders
{
    public class BillPartnerRoleRestWrapper
    {
        /// <summary>
        /// The converter attributes list the codes AG, WE, RE and RG with their roles; Unknown is
        /// given without a code.
        /// </summary>
        [IdocConverter("AG", CustomerPartnerrole.Purchaser)]
        [IdocConverter("WE", CustomerPartnerrole.Consignee)]
        [IdocConverter("RE", CustomerPartnerrole.InvoiceRecipient)]
        [IdocConverter("RG", CustomerPartnerrole.Regulator)]
        [IdocConverter(CustomerPartnerrole.Unknown)]
        [IdocProperty("PARVW")]
        public CustomerPartnerrole Role { get; set; }

        [IdocProperty("PARTN")]
        public string CustomerId { get; set; }
    }
}

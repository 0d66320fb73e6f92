/*
 * Pairs a qualifier with a BETRG amount. Value is a plain decimal, so an amount that is never set
 * reads as 0.
 */
using MisaNor.Core.Annotations;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    public class ShoppingCartPaymentWrapper
    {
        [IdocProperty("QUALF")]
        [MaxLength(3)]
        [Ignore]
        public string Qualifier { get; set; }

        [IdocProperty("BETRG")]
        [MaxLength(18)]
        [Ignore]
        public decimal Value { get; set; }
    }
}

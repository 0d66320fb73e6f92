/*
 * Holds one condition entry's values, each tagged with an IdocProperty key and marked Ignore. All
 * are strings except the nullable percentage. KRATE, MENGE, PREIS and KOBAS also carry
 * IdocIgnoreProperty for OrderRestWrapper, while BETRG and KPERC carry IdocIgnoreNull.
 */
using Newtonsoft.Json;
using SQLite;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.RestWrapper.Orders
{
    public class ConditionWrapper
    {
        [IdocProperty("KSCHL")]
        [MaxLength(4)]
        [Ignore]
        public string ConditionType { get; set; }

        [IdocProperty("BETRG")]
        [MaxLength(18)]
        [Ignore]
        [IdocIgnoreNull()]
        public string ConditionTotalPrice { get; set; }

        [IdocProperty("KRATE")]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [Ignore]
        public string Krate { get; set; }

        [IdocProperty("MENGE")]
        [MaxLength(15)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [Ignore]
        public string ConditionScaledCount { get; set; }

        [IdocProperty("PREIS")]
        [MaxLength(15)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [Ignore]
        public string ConditionPricePerUnit { get; set; }

        [IdocProperty("KOBAS")]
        [MaxLength(18)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [Ignore]
        public string ConditionBaseValue { get; set; }

        /// <summary>
        /// Being a nullable decimal, the percentage stays null when it is never set, instead of
        /// reading as 0.
        /// </summary>
        [IdocProperty("KPERC")]
        [MaxLength(8)]
        [IdocIgnoreNull()]
        [Ignore]
        public decimal? ConditionPercentage { get; set; }
    }
}

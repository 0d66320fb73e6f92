/*
 * Maps a payment term keyed by the JSON zterm code, with up to three description strings. It
 * provides a copy constructor that accepts null and value equality over all four fields.
 */
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("payment_conditions")]
    public class PaymentCondition : IIdentifiable<string>
    {
        [PrimaryKey]
        [JsonProperty("zterm")]
        public string Id { get; set; }

        public string Description { get; set; }

        public string SecondDescription { get; set; }

        public string ThirdDescription { get; set; }

        public PaymentCondition()
        {

        }

        public PaymentCondition(PaymentCondition copy)
        {
            // A null source yields an empty condition rather than an exception.
            if (copy == null) return;
            Id = copy.Id;
            Description = copy.Description;
            SecondDescription = copy.SecondDescription;
            ThirdDescription = copy.ThirdDescription;
        }

        /// <summary>
        /// SecondDescription is compared in Equals but not hashed, so equal objects still hash
        /// alike. Conditions that differ only in SecondDescription share a hash. All-null fields
        /// give 17*23*23*23 = 206839.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + (Id?.GetHashCode() ?? 0);
                hash = hash * 23 + (Description?.GetHashCode() ?? 0);
                hash = hash * 23 + (ThirdDescription?.GetHashCode() ?? 0);

                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            var paymentCondition = obj as PaymentCondition;
            return paymentCondition != null &&
                   Id == paymentCondition.Id &&
                   Description == paymentCondition.Description &&
                   SecondDescription == paymentCondition.SecondDescription &&
                   ThirdDescription == paymentCondition.ThirdDescription;
        }
    }
}

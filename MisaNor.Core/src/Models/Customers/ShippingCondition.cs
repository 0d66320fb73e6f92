/*
 * Maps a shipping condition keyed by the JSON vsbed code with its description, which the customer
 * shipping view also uses. Equality and hashing use both fields.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("shipping_conditions")]
    public class ShippingCondition : IIdentifiable<string>
    {
        [PrimaryKey]
        [JsonProperty("vsbed")]
        public string Id { get; set; }

        [JsonProperty("description")]
        [ForDatabaseView(typeof(CustomerShippingView))]
        public string Description { get; set; }

        public ShippingCondition()
        {

        }

        /// <summary>
        /// There is no null check here, so the source must be non-null.
        /// </summary>
        public ShippingCondition(ShippingCondition copy)
        {
            Description = copy.Description;
            Id = copy.Id;
        }

        /// <summary>
        /// Null strings add 0, so an all-null condition hashes to 8993 and matches another all-null
        /// one in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + (Id?.GetHashCode() ?? 0);
                hash = hash * 23 + (Description?.GetHashCode() ?? 0);

                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            var shippingCondition = obj as ShippingCondition;
            return shippingCondition != null &&
                   Id == shippingCondition.Id &&
                   Description == shippingCondition.Description;
        }
    }
}

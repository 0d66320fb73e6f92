/*
 * Binds the katr1 reference endpoint to attribute name id 1 and defines a value type that maps the
 * katr1 JSON field onto AttributeValue.
 */
using MisaNor.Core.Annotations;
using SQLite;
using Newtonsoft.Json;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    [Endpoint("references/katr1")]
    [Name("Kundenattribute")]
    public class AttributeKat1Wrapper : BaseAttributeKatWrapper<AttributeKat1CustomerAttributeValue>
    {
        public override int AttributeNameId => 1;

        public override string Name => "AttributeKat1";
    }

    [SynchronizableIgnore]
    [Table("customer_attributevalues")]
    public class AttributeKat1CustomerAttributeValue : BaseCustomerAttributeValue
    {
        /// <summary>
        /// With Ignore, SQLite writes no column for this property; the value comes only from the
        /// JSON response.
        /// </summary>
        [Ignore]
        [JsonProperty("katr1")]
        public override string AttributeValue { get; set; }
    }
}

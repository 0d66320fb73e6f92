/*
 * Binds the katr10 reference endpoint to attribute name id 7 and defines a value type that reads
 * the katr10 JSON field.
 */
using MisaNor.Core.Annotations;
using SQLite;
using Newtonsoft.Json;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    [Endpoint("references/katr10")]
    [Name("Kundenattribute")]
    public class AttributeKat10Wrapper : BaseAttributeKatWrapper<AttributeKat10CustomerAttributeValue>
    {
        public override int AttributeNameId => 7;
        
        public override string Name => "AttributeKat10";
    }

    [SynchronizableIgnore]
    [Table("customer_attributevalues")]
    public class AttributeKat10CustomerAttributeValue : BaseCustomerAttributeValue
    {
        /// <summary>
        /// Ignore keeps this property out of the customer_attributevalues columns, so the value
        /// exists only as deserialized from katr10.
        /// </summary>
        [Ignore]
        [JsonProperty("katr10")]
        public override string AttributeValue { get; set; }
    }
}

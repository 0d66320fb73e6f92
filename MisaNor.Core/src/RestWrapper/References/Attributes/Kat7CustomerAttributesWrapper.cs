/*
 * Binds the katr7 reference endpoint to attribute name id 5 and defines a value type that reads
 * the katr7 JSON field into AttributeValue.
 */
using MisaNor.Core.Annotations;
using SQLite;
using Newtonsoft.Json;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    [Endpoint("references/katr7")]
    [Name("Kundenattribute")]
    public class AttributeKat7Wrapper : BaseAttributeKatWrapper<AttributeKat7CustomerAttributeValue>
    {
        public override int AttributeNameId => 5;

        public override string Name => "AttributeKat7";
    }

    [SynchronizableIgnore]
    [Table("customer_attributevalues")]
    public class AttributeKat7CustomerAttributeValue : BaseCustomerAttributeValue
    {
        /// <summary>
        /// Ignore stops SQLite from mapping this property, so the value exists only in the object
        /// deserialized from the response.
        /// </summary>
        [Ignore]
        [JsonProperty("katr7")]
        public override string AttributeValue { get; set; }
    }
}

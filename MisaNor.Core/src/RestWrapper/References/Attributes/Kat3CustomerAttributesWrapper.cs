/*
 * Binds the katr3 reference endpoint to attribute name id 3 and defines a value type that reads
 * the katr3 JSON field into AttributeValue.
 */
using MisaNor.Core.Annotations;
using SQLite;
using Newtonsoft.Json;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    [Endpoint("references/katr3")]
    [Name("Kundenattribute")]
    public class AttributeKat3Wrapper : BaseAttributeKatWrapper<AttributeKat3CustomerAttributeValue>
    {
        public override int AttributeNameId => 3;

        public override string Name => "AttributeKat3";
    }

    [SynchronizableIgnore]
    [Table("customer_attributevalues")]
    public class AttributeKat3CustomerAttributeValue : BaseCustomerAttributeValue
    {
        /// <summary>
        /// Ignore stops SQLite from mapping this property, so the value lives only in the
        /// deserialized object.
        /// </summary>
        [Ignore]
        [JsonProperty("katr3")]
        public override string AttributeValue { get; set; }
    }
}

/*
 * Binds the katr8 reference endpoint to attribute name id 6 and defines a value type that maps the
 * katr8 JSON field onto AttributeValue.
 */
using MisaNor.Core.Annotations;
using SQLite;
using Newtonsoft.Json;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    [Endpoint("references/katr8")]
    [Name("Kundenattribute")]
    public class AttributeKat8Wrapper : BaseAttributeKatWrapper<AttributeKat8CustomerAttributeValue>
    {
        public override int AttributeNameId => 6;

        public override string Name => "AttributeKat8";
    }

    [SynchronizableIgnore]
    [Table("customer_attributevalues")]
    public class AttributeKat8CustomerAttributeValue : BaseCustomerAttributeValue
    {
        /// <summary>
        /// Ignore keeps this property out of the SQLite columns, so the value comes only from the
        /// katr8 JSON field.
        /// </summary>
        [Ignore]
        [JsonProperty("katr8")]
        public override string AttributeValue { get; set; }
    }
}

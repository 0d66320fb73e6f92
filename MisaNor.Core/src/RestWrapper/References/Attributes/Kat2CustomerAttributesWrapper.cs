/*
 * Binds the katr2 reference endpoint to attribute name id 2 and defines a value type that maps the
 * katr2 JSON field onto AttributeValue.
 */
using MisaNor.Core.Annotations;
using SQLite;
using Newtonsoft.Json;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    [Endpoint("references/katr2")]
    [Name("Kundenattribute")]
    public class AttributeKat2Wrapper : BaseAttributeKatWrapper<AttributeKat2CustomerAttributeValue>
    {
        public override int AttributeNameId => 2;

        public override string Name => "AttributeKat2";
    }

    [SynchronizableIgnore]
    [Table("customer_attributevalues")]
    public class AttributeKat2CustomerAttributeValue : BaseCustomerAttributeValue
    {
        /// <summary>
        /// Attribute order does not matter here: as in the other attribute types, the value is read
        /// from katr2 and is not stored as a column.
        /// </summary>
        [JsonProperty("katr2")]
        [Ignore]
        public override string AttributeValue { get; set; }
    }
}

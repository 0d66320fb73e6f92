/*
 * Binds the katr6 reference endpoint to attribute name id 4. Ids run 1 to 3 for katr1 to katr3 and
 * then 4 to 7 for katr6 to katr10.
 */
using MisaNor.Core.Annotations;
using SQLite;
using Newtonsoft.Json;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    [Endpoint("references/katr6")]
    [Name("Kundenattribute")]
    public class AttributeKat6Wrapper : BaseAttributeKatWrapper<AttributeKat6CustomerAttributeValue>
    {
        public override int AttributeNameId => 4;

        public override string Name => "AttributeKat6";
    }

    [SynchronizableIgnore]
    [Table("customer_attributevalues")]
    public class AttributeKat6CustomerAttributeValue : BaseCustomerAttributeValue
    {
        /// <summary>
        /// Ignore excludes this property from the customer_attributevalues columns, so it is filled
        /// only from the katr6 JSON field.
        /// </summary>
        [Ignore]
        [JsonProperty("katr6")]
        public override string AttributeValue { get; set; }
    }
}

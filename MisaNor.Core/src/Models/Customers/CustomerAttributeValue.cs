/*
 * Holds one possible value of a customer attribute together with its description. It is stored in
 * customer_attributevalues and keyed by a string built from the attribute name id and the value.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_attributevalues")]
    public class CustomerAttributeValue
    {
        [Ignore]
        public bool IsEditable
        {
            // False only for attribute name ids 3, 4 and 5; any other id, including null, counts
            // as editable.
            get { return AttributeNameId != 3 && AttributeNameId != 4 && AttributeNameId != 5; }
        }
   
        public CustomerAttributeValue()
        {
        }

        public CustomerAttributeValue(CustomerAttributeName attributeName, string value, string description)
        {
            AttributeName = attributeName;
            Value = value;
            Description = description;
        }

        [ForeignKey(typeof(CustomerAttributeName))]
        public int? AttributeNameId { get; set; }

        [ManyToOne]
        public CustomerAttributeName AttributeName { get; set; }

        [Indexed(Name = "attributevalue", Order = 1)]
        [ForDatabaseView(typeof(CustomerAttributesView))]
        public string Value { get; set; }

        [JsonProperty("description")]
        [ForDatabaseView(typeof(CustomerAttributesView))]
        public string Description { get; set; }

        [PrimaryKey]
        [ForDatabaseView(typeof(CustomerAttributesView))]
        public string Id
        {
            // The key is derived, not stored on its own: name id 7 with value "X1" gives "7X1",
            // and a null id gives just the value. The empty setter lets the column be assigned
            // when rows are read, while the key keeps following AttributeNameId and Value.
            get => AttributeNameId.ToString() + Value;
            set { }
        }
    }
}

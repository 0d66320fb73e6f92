/*
 * Stores one attribute value of a customer as a row of customer_attributes. Its foreign keys are
 * CustomerId and AttributeNameId, and SQLite-Net Extensions resolves them into the Customer and
 * AttributeName references. Equality compares the id, customer, value and name id.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_attributes")]
    public class CustomerAttribute
    {
        [PrimaryKey, AutoIncrement, ForDatabaseView(typeof(CustomerAttributesView))]
        public int? Id { get; set; }

        [Indexed(Name = "attributevalue", Order = 1)]
        [ForDatabaseView(typeof(CustomerAttributesView))]
        public string Value { get; set; }

        /// <summary>
        /// Marked Ignore, so it is never written to or read from the table and is only filled in
        /// memory.
        /// </summary>
        [Ignore]
        public CustomerAttributeValue AttributeValue { get; set; }

        [ForeignKey(typeof(Customer))]
        public string CustomerId { get; set; }

        [ManyToOne]
        public Customer Customer { get; set; }

        [ForeignKey(typeof(CustomerAttributeName))]
        public int? AttributeNameId { get; set; }

        [ManyToOne]
        public CustomerAttributeName AttributeName { get; set; }

        public override bool Equals(object obj)
        {
            var attr = obj as CustomerAttribute;
            if (attr == null) return false;
            return (Id == attr.Id &&
                    CustomerId == attr.CustomerId &&
                    Value == attr.Value &&
                    AttributeNameId == attr.AttributeNameId);
        }
        /// <summary>
        /// Value is compared in Equals but left out here, which still gives equal objects equal
        /// hashes. A null Id or AttributeNameId hashes to 0, so with all three fields null the
        /// result is 17*23*23*23 = 206839. Unchecked lets larger values wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + Id.GetHashCode();
                hash = hash * 23 + (CustomerId?.GetHashCode() ?? 0);
                hash = hash * 23 + AttributeNameId.GetHashCode();

                return hash;
            }
        }
    }
}

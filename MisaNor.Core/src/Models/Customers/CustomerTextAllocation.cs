/*
 * Links a customer to a text line under a text section, stored as its own row with an
 * auto-increment id. Equality compares the id and the three foreign keys, never the loaded
 * references.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.RestWrapper.Common;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Runtime.Serialization;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_text_allocation")]
    public class CustomerTextAllocation
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        [ForeignKey(typeof(Customer))]
        public string CustomerId { get; set; }

        [ManyToOne]
        public Customer Customer { get; set; }

        [ForeignKey(typeof(CustomerTextSection))]
        public string CustomerTextSectionId { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps the section reference out of data-contract serialization, unlike
        /// the customer and line references.
        /// </summary>
        [ManyToOne, IgnoreDataMember]
        public CustomerTextSection CustomerTextSection { get; set; }

        [ForeignKey(typeof(CustomerTextLine))]
        public int? CustomerTextLineId { get; set; }

        [ManyToOne]
        public CustomerTextLine CustomerTextLine { get; set; }

        public override bool Equals(object obj)
        {
            var text = obj as CustomerTextAllocation;
            if (text == null) return false;
            return (Id == text.Id &&
                    CustomerId == text.CustomerId &&
                    CustomerTextSectionId == text.CustomerTextSectionId &&
                    CustomerTextLineId == text.CustomerTextLineId);
        }

        /// <summary>
        /// Uses the same four fields as Equals, so equal allocations always hash alike. With every
        /// field null each step adds 0, giving 17*23^4 = 4757297.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + Id.GetHashCode();
                hash = hash * 23 + (CustomerId?.GetHashCode() ?? 0);
                hash = hash * 23 + (CustomerTextSectionId?.GetHashCode() ?? 0);
                hash = hash * 23 + CustomerTextLineId.GetHashCode();

                return hash;
            }
        }
    }
}

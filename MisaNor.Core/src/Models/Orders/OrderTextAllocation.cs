/*
 * Links an order to a text through three foreign keys: the order, a customer text section and an
 * order text line. SQLiteNetExtensions resolves each of them into its object.
 */
using System.Runtime.Serialization;
using MisaNor.Core.Models.Customers;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("order_text_allocation")]
    public class OrderTextAllocation
    {
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }


        [ForeignKey(typeof(Order))]
        public string OrderId { get; set; }
        
        [ManyToOne]
        public Order Order { set; get; }



        [ForeignKey(typeof(CustomerTextSection))]
        public string CustomerTextSectionId { set; get; }

        /// <summary>
        /// Left out of data-contract serialization, while CustomerTextSectionId is not.
        /// </summary>
        [IgnoreDataMember]
        [ManyToOne]
        public CustomerTextSection CustomerTextSection { set; get; }



        [ForeignKey(typeof(OrderTextLine))]
        public int? OrderTextLineId { set; get; }

        [ManyToOne]
        public OrderTextLine OrderTextLine { set; get; }

    }
}

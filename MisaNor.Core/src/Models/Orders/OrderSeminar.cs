/*
 * Models a seminar order in its own table. It extends BaseOrder with seminar and consultant-use
 * item lists that cascade with the order, external identifiers, and flags for sent PDFs. The two
 * copy constructors build one from another seminar order or from any BaseOrder.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("orders_seminar")]
    [Name("Seminar")]
    public class OrderSeminar : BaseOrder
    {
        /// <summary>
        /// The cascade setting makes SQLiteNetExtensions save, load and delete these lines together
        /// with the order.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ShoppingCartItemSeminar> ShoppingCartItemSeminar{ get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ShoppingCartItemConsultantUse> ShoppingCartItemConsultantUse { get; set; }


        public string ExternalSeminarId { get; set; }
        public string ExternalConsultantId { get; set; }

        public bool SeminarPdfSend { get; set; }
        public bool ConsultantPdfSend { get; set; }

        public string ExternalId { get; set; }

        public OrderSeminar()
        {
        }

        /// <summary>
        /// The new order shares both item lists with the source. ExternalSeminarId,
        /// ExternalConsultantId, ExternalId and the two PDF flags are not copied and keep their
        /// defaults.
        /// </summary>
        public OrderSeminar(OrderSeminar order)
        {
            ContractDate = order.ContractDate;
            CreatingUser = order.CreatingUser;
            CreatingUserId = order.CreatingUserId;
            CreationDate = order.CreationDate;
            Customer = order.Customer;
            CustomerId = order.CustomerId;
            Description = order.Description;
            Id = order.Id;
            OrderDate = order.OrderDate;
            OrderNumber = order.OrderNumber;
            OrderType = order.OrderType;
            ShoppingCartItemSeminar = order.ShoppingCartItemSeminar;
            ShoppingCartItemConsultantUse = order.ShoppingCartItemConsultantUse;
            SyncError = order.SyncError;
            SyncStatus = order.SyncStatus;
            TotalPrice = order.TotalPrice;
        }

        /// <summary>
        /// Takes only the BaseOrder fields, so an Order can be turned into a seminar order. Both
        /// item lists stay null.
        /// </summary>
        public OrderSeminar(BaseOrder order)
        {
            ContractDate = order.ContractDate;
            CreatingUser = order.CreatingUser;
            CreatingUserId = order.CreatingUserId;
            CreationDate = order.CreationDate;
            Customer = order.Customer;
            CustomerId = order.CustomerId;
            Description = order.Description;
            Id = order.Id;
            OrderDate = order.OrderDate;
            OrderNumber = order.OrderNumber;
            OrderType = order.OrderType;
            SyncError = order.SyncError;
            SyncStatus = order.SyncStatus;
            TotalPrice = order.TotalPrice;
        }
     }
}

/*
 * Pairs an order with a flag that tells whether its data changed, so the two can be passed
 * together.
 */
namespace MisaNor.Core.Models.Orders
{
    public class OrderPersist
    {
        public bool DataHasChanged { get; set; }
        public Order Order { get; set; }

        public OrderPersist() {}

        public OrderPersist(bool dataHasChanged, Order order)
        {
            DataHasChanged = dataHasChanged;
            Order = order;
        }
    }
}

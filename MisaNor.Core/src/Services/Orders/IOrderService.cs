/*
 * Declares the order workflow: tracking a current order, building and refreshing shopping-cart and
 * order-list templates, changing an order's type or customer, and finishing, deleting and loading
 * orders. It also manages OrderPersist entries addressed by order id. Most async members take a
 * CancellationToken that defaults to none, so callers may leave it out. Several members take an
 * optional order or customer that defaults to null.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Orders.Management;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Orders
{
    public interface IOrderService
    {
        Order GetCurrentOrder();

        int GetInsertPositionOfHeader(OrderListSectionHeader header, List<OrderListTemplate> basketList);

        /// <summary>
        /// T must derive from Order and have a parameterless constructor. The result is typed as
        /// the base Order, so callers who need T-specific members must cast it.
        /// </summary>
        Task<Order> GetOrderByType<T>(string id, CancellationToken cancellationToken = default(CancellationToken)) where T : Order, new();

        Task<bool> DeleteOrder(string id);

        Task<bool> IsOrderPending();

        /// <summary>
        /// The customer id and the Customer object are both optional and default to null. The
        /// result is the list of templates prepared for the order.
        /// </summary>
        Task<List<OrderListTemplate>> PrepareOrder(string customerId = null, Customer customer = null, CancellationToken cancellationToken = default(CancellationToken));

        Task ChangeCurrentOrderCustomer(string customerId, Customer customer, CancellationToken cancellationToken = default(CancellationToken));

        Task<List<ShoppingCartItem>> GetShoppingCarItems(CancellationToken cancellationToken = default(CancellationToken));

        bool IsShoppingBasketEmpty(Order order = null);

        Task<bool> ChangeOrderType(OrderType newType, BaseOrder order = null, CancellationToken cancellationToken = default(CancellationToken));

        Task ClearCurrentOrder(bool deleteShoppingCartItems = true);

        Task FinishOrder(Order order);

        Task<List<OrderListTemplate>> RefreshShoppingCart(ObservableCollection<OrderListTemplate> orderList, List<OrderListTemplate> basketList, Order order);

        /// <summary>
        /// The flag defaults differ: discount and filterBySalesState are off unless passed, while
        /// includeAllArticles is on. The date must always be given.
        /// </summary>
        Task<ObservableCollection<OrderListTemplate>> GenerateOrderListByMaterialGroup(MaterialGroup group, Order order, List<OrderListTemplate> basketList, DateTime date, bool discount = false, bool filterBySalesState = false, bool includeAllArticles = true, CancellationToken cancellationToken = default(CancellationToken));

        Task ShowOpenOrders(CancellationToken cancellationToken = default(CancellationToken));

        Task<IEnumerable<OrderManagementTemplate>> GetAllOrdersAsTemplates(DateTime minDate, User user = null, string customerId = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<Order> GetOrderForOrderId(string id, CancellationToken cancellationToken = default(CancellationToken));

        Task<List<OrderListTemplate>> GenerateOrderTemplateList(Order order, bool editableArticles = true, CancellationToken cancellationToken = default(CancellationToken));

        Task UpdateOrder(Order order, CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> HandleContactReportsOnOrderTypeChange(Order order, CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> CheckIfOrderTypeCanBeEdited(Order order);

        Task<DeliveryFigure> GetDeliveryFigures(CancellationToken cancellationToken = default(CancellationToken));

        Task<List<OrderTextAllocation>> GetOrderTextAllocationsForOrder(string orderId, CancellationToken cancellationToken = default(CancellationToken));

        Task<string> GetOrderTypeDescription(BaseOrder order, string defaultValue = "");

        /// <summary>
        /// GetUpdatingOrder returns an OrderPersist looked up by order id. AddUpdatingOrder, below
        /// it, takes a full Order and a nullable dataHasChanged flag that defaults to null.
        /// </summary>
        OrderPersist GetUpdatingOrder(string orderId);

        void AddUpdatingOrder(Order order, bool? dataHasChanged = null);

        void ClearAllUpdatingOrders();

        void ClearUpdatingOrder(string orderId);
    }
}

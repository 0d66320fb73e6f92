/*
 * Declares the seminar version of the order workflow, working on OrderSeminar and
 * ShoppingCartItemSeminar. It covers the current seminar order, basket state, changing the
 * customer, generating templates and order lists, updating participants, and finishing and
 * deleting orders. Only GetSeminarOrderByType accepts a CancellationToken.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Wrapper.Orders.Detail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Orders
{
    public interface ISeminarOrderService
    {
        OrderSeminar GetCurrentOrderSeminar();

        Task<bool> DeleteSeminarOrder(string id);

        /// <summary>
        /// T must be an OrderSeminar subtype with a parameterless constructor. The result is typed
        /// as OrderSeminar.
        /// </summary>
        Task<OrderSeminar> GetSeminarOrderByType<T>(string id, CancellationToken cancellationToken = default(CancellationToken)) where T : OrderSeminar, new();

        Task<List<OrderListTemplate>> PrepareOrder(string customerId = null, Customer customer = null);

        Task ChangeCurrentSeminarOrderCustomer(string customerId, Customer customer);

        bool IsSeminarShoppingBasketEmpty(OrderSeminar order = null);

        Task ClearCurrentSeminarOrder(bool deleteShoppingCartItems = true);

        Task FinishSeminarOrder(OrderSeminar order);

        Task<List<OrderListTemplate>> RefreshSeminarShoppingCart(ObservableCollection<OrderListTemplate> orderList, List<OrderListTemplate> basketList, OrderSeminar order);

        Task<List<OrderListTemplate>> GenerateOrderSeminarTemplateList(OrderSeminar order, bool editableArticles = true);

        /// <summary>
        /// The list is chosen by a materialIdentifier string rather than a MaterialGroup. Both
        /// discount and filterBySalesState default to false.
        /// </summary>
        Task<ObservableCollection<OrderListTemplate>> GenerateSeminarOrderList(OrderSeminar order, List<OrderListTemplate> basketList, DateTime date, string materialIdentifier, bool discount = false, bool filterBySalesState = false);

        Task UpdateSeminarOrder(OrderSeminar order);

        Task UpdateParticipantsForSeminarOrder(List<ShoppingCartItemSeminar> seminars);

        Task ShowOpenOrders();
    }
}

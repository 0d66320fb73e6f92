/*
 * Declares the contract for customer discounts. It covers checking whether a percental discount
 * may be added for a customer and product tree pair, picking the tier of a percental or net-price
 * discount for a shopping-cart item, and collecting discounts for one article, many articles or a
 * pair of tree members at a given timestamp. Reads are asynchronous and accept an optional
 * cancellation token, while the update and delete members take none. Some methods return
 * DiscountWrapper lists or observable collections instead of raw IDiscount lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Wrapper.Conditions;

namespace MisaNor.Core.Services.CustomerConditions
{
    public interface ICustomerConditionService
    {
        /// <summary>
        /// The synchronous overload works on raw tree members, while the overload below takes
        /// ConditionWrapper instances and must be awaited.
        /// </summary>
        bool IsPercentalDiscountAddable(ICustomerTreeMember customer, IProductTreeMember product);
        Task<bool> IsPercentalDiscountAddable(ConditionWrapper<ICustomerTreeMember> customer,
            ConditionWrapper<IProductTreeMember> product, CancellationToken cancellationToken = default);

        /// <summary>
        /// The shopping-cart item is the input that selects the tier, and the parameter is spelled
        /// shoopingCartItem in both tier methods.
        /// </summary>
        Task<PercentalDiscountTier> GetPercentalDiscountTier(PercentalDiscount discount,
            ShoppingCartItem shoopingCartItem, CancellationToken cancellationToken = default);

        Task<NetPriceDiscountTier> GetNetPriceDiscountTier(NetPriceDiscount discount,
            ShoppingCartItem shoopingCartItem, CancellationToken cancellationToken = default);

        /// <summary>
        /// The plain variants return IEnumerable and the Effective variants return List, and every
        /// one of them takes contextTimestamp as the reference time.
        /// </summary>
        Task<IEnumerable<IDiscount>> CustomerDiscountsForArticle(Customer customer,
            BaseArticle article, DateTime contextTimestamp, CancellationToken cancellationToken = default);

        Task<IEnumerable<IDiscount>> CustomerDiscountsForArticles(Customer customer,
            IEnumerable<BaseArticle> articles, DateTime contextTimestamp, CancellationToken cancellationToken = default);

        Task<List<IDiscount>> EffectiveCustomerDiscountForArticle(Customer customer,
            BaseArticle article, DateTime contextTimestamp, CancellationToken cancellationToken = default);

        /// <summary>
        /// The optional discounts list defaults to null, so callers may pass an already loaded list
        /// or leave it out.
        /// </summary>
        Task<List<IDiscount>> EffectiveCustomerDiscountForTreeMembers(ConditionWrapper<ICustomerTreeMember> customer,
            ConditionWrapper<IProductTreeMember> product, DateTime contextTimestamp, List<IDiscount> discounts = null,
            CancellationToken cancellationToken = default);


        /// <summary>
        /// The result is keyed by BaseArticle, so a lookup needs the same article objects, or ones
        /// equal under BaseArticle's equality.
        /// </summary>
        Task<IDictionary<BaseArticle, List<IDiscount>>> EffectiveCustomerDiscountForArticles(Customer customer,
            IEnumerable<BaseArticle> articles, DateTime contextTimestamp, CancellationToken cancellationToken = default);

        /// <summary>
        /// allSubGroups and allHeaders default to false and includeNetPrices defaults to true, so a
        /// call with only the two tree members keeps net prices in.
        /// </summary>
        Task<List<IDiscount>> GetDiscountsForCustomerAndProduct(
            ConditionWrapper<ICustomerTreeMember> customerTreeMember,
            ConditionWrapper<IProductTreeMember> productTreeMember, bool allSubGroups = false,
            bool allHeaders = false, bool includeNetPrices = true, CancellationToken cancellationToken = default);

        Task<List<DiscountWrapper>> GetDiscountWrappers(DateTime contextTimestamp,
            ConditionWrapper<ICustomerTreeMember> customer, ConditionWrapper<IProductTreeMember> product,
            ObservableCollection<ConditionWrapper<ICustomerTreeMember>> customers = null,
            ObservableCollection<ConditionWrapper<IProductTreeMember>> productGroups = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// This method takes the same flags as GetDiscountsForCustomerAndProduct plus
        /// formatPeriods, and its result is an ObservableCollection.
        /// </summary>
        Task<ObservableCollection<DiscountWrapper>> GetDiscountWrappersForCustomerAndProduct(
            ConditionWrapper<ICustomerTreeMember> customerTreeMember, ConditionWrapper<IProductTreeMember> productTreeMember,
            bool allSubGroups = false, bool allHeaders = false, bool formatPeriods = false, bool includeNetPrices = true,
            CancellationToken cancellationToken = default);

        Task<bool> UpdatePercentalDiscounts(List<PercentalDiscount> discounts);

        Task<bool> UpdatePercentalDiscount(PercentalDiscount discount);

        /// <summary>
        /// The class constraint is the only restriction on T, so any reference type is accepted at
        /// the call site.
        /// </summary>
        Task<bool> DeleteDiscount<T>(T discount) where T : class;
    }
}

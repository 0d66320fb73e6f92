/*
 * Finds the percental and net price discounts that apply to a customer and a product or article,
 * decides which of them take effect, shapes them into display wrappers, and saves or deletes them
 * together with their tiers. Discount rows come from the base class's MainConnection. They are
 * narrowed by validity date, by customer tree (customer, subgroup, group) and by product tree or
 * article. The ChooseEffective methods then run a fixed priority cascade that stops at the first
 * discount whose first tier starts at zero. The synchronization service is shared state: it marks
 * saved and deleted rows, and loaders use it to drop rows pending deletion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Conditions;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using MvvmCross;

namespace MisaNor.Core.Services.CustomerConditions
{
    /// <summary>
    /// MainConnection is not declared here; it comes from DatabaseAware, built from the connection
    /// service passed to the constructor.
    /// </summary>
    public class CustomerConditionService : DatabaseAware, ICustomerConditionService
    {
        /// <summary>
        /// Marks discounts for update or delete sync, and tells the loaders which rows are pending
        /// deletion so they can drop them.
        /// </summary>
        readonly ISynchronizationService _synchronizationService;
        /// <summary>
        /// Supplies the customer tree ordered by group, which is used to turn IndividualsId values
        /// into display names.
        /// </summary>
        readonly MisaNor.Core.Services.Customers.ICustomerService _customerService;

        public CustomerConditionService(
            IDatabaseConnectionService connectionService,
            ISynchronizationService synchronizationService,
            MisaNor.Core.Services.Customers.ICustomerService customerService) : base(connectionService)
        {
            _synchronizationService = synchronizationService;
            _customerService = customerService;
        }

        /// <summary>
        /// The customer side must be an actual Customer, not a group or subgroup, so a null
        /// customer fails the type test and gives false. The product side may be a Product,
        /// ProductGroup or ProductSection.
        /// </summary>
        public bool IsPercentalDiscountAddable(ICustomerTreeMember customerTreeMember, IProductTreeMember productTreeMember)
        {
            if (!(customerTreeMember is Customer) || productTreeMember == null)
            {
                return false;
            }

            return productTreeMember is Product || productTreeMember is ProductGroup
                || productTreeMember is ProductSection;
        }

        /// <summary>
        /// Walks up both header chains to the enclosing product section and customer group. If both
        /// exist and already share a live discount, it refuses; otherwise it falls back to the type
        /// check on the raw items.
        /// </summary>
        public async Task<bool> IsPercentalDiscountAddable(
            ConditionWrapper<ICustomerTreeMember> customerWrapper,
            ConditionWrapper<IProductTreeMember> productWrapper,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            
            // Missing wrappers cannot be placed in either tree, so nothing is addable.
            if (customerWrapper == null || productWrapper == null) return false;
            var customer = customerWrapper.Item;
            var product = productWrapper.Item;
            
            ConditionWrapper<IProductTreeMember> productSection = null;
            ConditionWrapper<ICustomerTreeMember> customerGroup = null;

            //find the headers
            for (var iterator = productWrapper; iterator != null && productSection == null;)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return false;
                }

                // The iterator only moves up in the else branch. Finding a section header sets
                // productSection, and the loop condition ends the walk; reaching a null Header
                // ends it with productSection still null.
                var header = iterator as ConditionHeader<IProductTreeMember>;
                if (header != null && header.IsProductSection)
                {
                    productSection = iterator;
                }
                else
                {
                    iterator = iterator.Header;
                }
            }

            for (var iterator = customerWrapper; iterator != null && customerGroup == null;)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return false;
                }

                // Same walk on the customer side. It stops at the first header flagged as a
                // customer group, or leaves customerGroup null once the chain runs out.
                var header = iterator as ConditionHeader<ICustomerTreeMember>;
                if (header != null && header.IsCustomerGroup)
                {
                    customerGroup = iterator;
                }
                else
                {
                    iterator = iterator.Header;
                }
            }

            //check for existing
            if (productSection != null && customerGroup != null)
            {
                // Exact match only: allSubGroups and allHeaders are false, periods are not
                // reformatted, and net prices are included. Discounts whose customer or product
                // name cannot be resolved are dropped by that method, so they never block here.
                var conditions = await GetDiscountWrappersForCustomerAndProduct(customerGroup, productSection, false,
                    false, false, true
                    , cancellationToken);

                // A single wrapper that is not deleted is enough to refuse another condition for
                // this section and group pair.
                if (conditions != null && conditions.Any(item => !item.IsDeleted))
                {
                    Logger.Info("productSection=" + productSection.Title + "; customerGroup=" + customerGroup.Title
                                                 + ". Cannot Add Conditions!");
                    return false;
                }
            }


            // Reached when either header is missing or no live discount was found. The answer then
            // depends only on the item types.
            return IsPercentalDiscountAddable(customer, product);
        }

        /// <summary>
        /// Picks the tier by the summed price. The item amount is truncated to a whole number and
        /// multiplied by the gross price, and the last tier in list order whose MinSummedPriceValue
        /// is reached wins. Example: thresholds 0, 100 and 500, amount 3.7, gross 40 give (int)3.7
        /// = 3 and 3 × 40 = 120, so the 100 tier is chosen. Below every threshold the first tier is
        /// still returned, and an empty list gives null. shoopingCartItem is not null-checked.
        /// </summary>
        public async Task<PercentalDiscountTier> GetPercentalDiscountTier(PercentalDiscount discount,
            ShoppingCartItem shoopingCartItem, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (discount == null) return null;
            
            //load tiers data
            if (discount.Tiers == null)
            {
                // Tiers are only loaded when absent, so a discount whose tiers were loaded earlier
                // is not queried again.
                await discount.LoadTiers(MainConnection, cancellationToken);
            }

            // LoadTiers can leave Tiers null, and there is then nothing to choose from.
            if (discount.Tiers == null)
            {
                return null;
            }
            // The (int) cast cuts off the fractional part of AmountFeeBased before the
            // multiplication, toward zero.
            var price = (decimal)(int)shoopingCartItem.AmountFeeBased * shoopingCartItem.GrossPriceValue;


            // The default is the first tier even when its threshold is not reached, so a non-empty
            // tier list never yields null.
            var tier = discount.Tiers.FirstOrDefault();
            foreach (var percentalDiscountTier in discount.Tiers)
            {
                if (price >= percentalDiscountTier.MinSummedPriceValue)
                {
                    tier = percentalDiscountTier;
                }
            }

            return tier;
        }

        /// <summary>
        /// Same selection as the percental tier, but by item count: the last tier in list order
        /// whose MinItemCount is not above AmountFeeBased wins. Example: thresholds 1, 10 and 50
        /// with an amount of 12 choose the 10 tier.
        /// </summary>
        public async Task<NetPriceDiscountTier> GetNetPriceDiscountTier(NetPriceDiscount discount,
            ShoppingCartItem shoopingCartItem, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (discount == null) return null;
            //load tiers data
            if (discount.Tiers == null)
            {
                await discount.LoadTiers(MainConnection, cancellationToken);
            }

            if (discount.Tiers == null)
            {
                return null;
            }

            // Unlike the percental tier, the amount is compared untruncated, so 9.5 items do not
            // reach a threshold of 10.
            var addedValue = shoopingCartItem.AmountFeeBased;

            var tier = discount.Tiers.FirstOrDefault();
            foreach (var netPriceDiscountTier in discount.Tiers)
            {
                if (addedValue >= netPriceDiscountTier.MinItemCount)
                {
                    tier = netPriceDiscountTier;
                }
            }

            return tier;
        }

        public async Task<IEnumerable<IDiscount>> CustomerDiscountsForArticle(Customer customer,
            BaseArticle article, DateTime contextTimestamp,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Wraps the single article into an array and reuses the batch method, so both return
            // the same unranked set of discounts.
            return await CustomerDiscountsForArticles(customer, new[] { article }, contextTimestamp, cancellationToken);
        }

        /// <summary>
        /// Returns every matching discount of both kinds without ranking. Use
        /// EffectiveCustomerDiscountForArticles when only the applying ones are wanted.
        /// </summary>
        public async Task<IEnumerable<IDiscount>> CustomerDiscountsForArticles(Customer customer,
            IEnumerable<BaseArticle> articles, DateTime contextTimestamp,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            customer.RequiresNotNull(nameof(customer));
            articles.RequiresNotNull(nameof(articles));
            contextTimestamp.RequiresNotNull(nameof(contextTimestamp));

            // Materialises the sequence once, because both loaders enumerate it.
            var articlesList = articles as IList<BaseArticle> ?? articles.ToList();

            var netpriceDiscounts = await LoadNetPriceDiscountsForArticles(customer, articlesList, contextTimestamp,
                cancellationToken);
            var percentalDiscounts = await LoadPercentalDiscountsForArticles(customer, articlesList, contextTimestamp,
                cancellationToken);


            // Percental discounts come first and net prices after them. Union drops duplicates
            // under the default equality of the discount objects.
            return percentalDiscounts.Cast<IDiscount>().Union(netpriceDiscounts);
        }

        /// <summary>
        /// Returns null rather than an empty list when the article has no effective discount, so
        /// callers must check for null.
        /// </summary>
        public async Task<List<IDiscount>> EffectiveCustomerDiscountForArticle(Customer customer, BaseArticle article,
            DateTime contextTimestamp, CancellationToken cancellationToken = default(CancellationToken))
        {
            var discounts = await EffectiveCustomerDiscountForArticles(customer, new[] { article }, contextTimestamp,
                cancellationToken);

            if (discounts == null || !discounts.ContainsKey(article))
            {
                return null;
            }

            return discounts[article];
        }

        /// <summary>
        /// Either loads the discounts valid at contextTimestamp for the two tree members, with
        /// allSubGroups false and allHeaders true, or takes the caller's list and splits it by
        /// Kind. Net prices take precedence over percentals.
        /// </summary>
        public async Task<List<IDiscount>> EffectiveCustomerDiscountForTreeMembers(
            ConditionWrapper<ICustomerTreeMember> customer, ConditionWrapper<IProductTreeMember> product,
            DateTime contextTimestamp, List<IDiscount> discounts = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            List<NetPriceDiscount> netPrices=null;
            List<PercentalDiscount> percentalDiscounts = null;

            if (discounts == null)
            {
                netPrices = (await
                    LoadNetPriceDiscountsForProductTreeMember(customer, product, false, true, contextTimestamp,
                        cancellationToken)).Cast<NetPriceDiscount>().ToList();
                percentalDiscounts = (await
                        LoadPercentalDiscountsForProductTreeMember(customer, product, false, true, contextTimestamp,
                            cancellationToken))
                    .Cast<PercentalDiscount>().ToList();
            }


            // netPrices is still null only when a list was passed in, so the filter never runs on
            // a null discounts list.
            netPrices = netPrices ?? discounts.Where(item => item.Kind == DiscountKind.NetPrice).Cast<NetPriceDiscount>().ToList();
            // As soon as any net price exists, percental discounts are ignored, even when the net
            // price cascade returns an empty list.
            if (netPrices.Any())
            {
                return await ChooseEffectiveNetPriceDiscount(netPrices, cancellationToken);
            }
            
            percentalDiscounts = percentalDiscounts ?? discounts.Where(item => item.Kind == DiscountKind.Percental)
                                     .Cast<PercentalDiscount>().ToList();
            return await ChooseEffectivePercentalDiscount(percentalDiscounts, cancellationToken);
        }

        /// <summary>
        /// Builds a map from each article to its effective discounts. The chosen net prices go in
        /// first, and the chosen percental discounts are appended to the same list. Articles with
        /// neither are absent from the map. On cancellation the partly filled map is returned, not
        /// an exception.
        /// </summary>
        public async Task<IDictionary<BaseArticle, List<IDiscount>>> EffectiveCustomerDiscountForArticles(
            Customer customer, IEnumerable<BaseArticle> articles, DateTime contextTimestamp,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            customer.RequiresNotNull(nameof(customer));
            articles.RequiresNotNull(nameof(articles));
            contextTimestamp.RequiresNotNull(nameof(contextTimestamp));

            // ToDictionary throws ArgumentException when two articles share an Id.
            var articlesById = articles.ToDictionary(article => article.Id);

            var result = new Dictionary<BaseArticle, List<IDiscount>>();

            var netpriceDiscounts = await LoadNetPriceDiscountsForArticles(customer, articlesById.Values,
                contextTimestamp, cancellationToken);
            var netpricesPerArticle = new Dictionary<string, IList<NetPriceDiscount>>();

            // Net prices are bucketed by ArticleId. They match exactly one article each, because
            // LoadNetPriceDiscountsForArticles filtered them by these Ids.
            foreach (var netprice in netpriceDiscounts)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return result;
                }

                var articleId = netprice.ArticleId;

                if (!netpricesPerArticle.ContainsKey(articleId))
                {
                    netpricesPerArticle[articleId] = new List<NetPriceDiscount>();
                }

                netpricesPerArticle[articleId].Add(netprice);
                // CheckTiers in the cascade reloads tiers in any case. This load only fills those
                // that are still missing for later readers.
                if(netprice.Tiers==null)
                    await netprice.LoadTiers(MainConnection, cancellationToken);
            }


            foreach (var pair in netpricesPerArticle)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return result;
                }

                var articleId = pair.Key;

                // Runs the subgroup, group, customer priority cascade over this article's net
                // prices.
                var discounts = await ChooseEffectiveNetPriceDiscount(pair.Value, cancellationToken);

                if (discounts == null || !discounts.Any())
                {
                    continue;
                }

                // The key is always present, since every ArticleId came from articlesById through
                // the loader's filter.
                result[articlesById[articleId]] = discounts;
            }

            var percentalDiscounts = await LoadPercentalDiscountsForArticles(customer, articlesById.Values,
                contextTimestamp, cancellationToken);
            var percentalDiscountsPerArticle = new Dictionary<string, IList<PercentalDiscount>>();
            foreach (var percentalDiscount in percentalDiscounts)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return result;
                }

                var discountProductLocator = percentalDiscount.ProductLocator;

                // One percental discount can hit several articles. Any article whose product
                // locator intersects the discount's locator receives it.
                var articlesAffectedByPercentalDiscount = articlesById
                    .Values
                    .Where(article => discountProductLocator.Intersect(new ProductLocator(article.ProductId)));
                foreach (var article in articlesAffectedByPercentalDiscount)
                {
                    if (!percentalDiscountsPerArticle.ContainsKey(article.Id))
                    {
                        percentalDiscountsPerArticle[article.Id] = new List<PercentalDiscount>();
                    }

                    percentalDiscountsPerArticle[article.Id].Add(percentalDiscount);
                }

                // Tiers are loaded once per discount, not once per affected article.
                if (percentalDiscount.Tiers == null) await percentalDiscount.LoadTiers(MainConnection, cancellationToken);
            }


            foreach (var pair in percentalDiscountsPerArticle)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return result;
                }

                var articleId = pair.Key;
                var discount = await ChooseEffectivePercentalDiscount(pair.Value, cancellationToken);

                if (discount == null || !discount.Any())
                {
                    continue;
                }

                var article = articlesById[articleId];

                // An article that already has net prices gets its percental choice appended, so
                // the net price entries stay first in the list.
                if (result.ContainsKey(article) && result[articlesById[articleId]] != null)
                {
                    result[articlesById[articleId]].AddRange(discount);
                }
                else
                {
                    result[articlesById[articleId]] = discount;
                }
            }

            return result;
        }

        /// <summary>
        /// No timestamp is passed on, so the loaders return discounts regardless of their validity
        /// dates. The result lists percental discounts first, then net prices unless
        /// includeNetPrices is false.
        /// </summary>
        public async Task<List<IDiscount>> GetDiscountsForCustomerAndProduct
            (ConditionWrapper<ICustomerTreeMember> customerTreeMember,
                ConditionWrapper<IProductTreeMember> productTreeMember, bool allSubGroups = false,
                bool allHeaders = false, bool includeNetPrices = true,
                CancellationToken cancellationToken = default(CancellationToken))
        {
            var watch = Stopwatch.StartNew();
            var result = new List<IDiscount>();

            //load percental discounts
            var percentalDiscounts = (await LoadPercentalDiscountsForProductTreeMember
                (customerTreeMember
                    , productTreeMember
                    , allSubGroups
                    , allHeaders
                    , cancellationToken: cancellationToken)).ToList();

            if (percentalDiscounts != null && percentalDiscounts.Any())
            {
                result.AddRange(percentalDiscounts);
            }

            // Leaving here means no net price query is made at all.
            if (!includeNetPrices) return result;
            var netDiscounts = (await LoadNetPriceDiscountsForProductTreeMember(
                customerTreeMember
                , productTreeMember
                , allSubGroups
                , allHeaders
                , cancellationToken: cancellationToken)).ToList();

            if (netDiscounts != null && netDiscounts.Any())
            {
                result.AddRange(netDiscounts);
            }


            watch.Stop();
            watch.Log();

            return result;
        }

        /// <summary>
        /// Joins the non-blank names with " &gt; ". For example "Group A" and "Shoes" give "Group A
        /// &gt; Shoes", only "Shoes" gives "Shoes", and two blank names give an empty string.
        /// </summary>
        private string GetBreadCrump(string customerString, string productString)
        {
            var breadCrump = string.Empty;
            if (!string.IsNullOrWhiteSpace(customerString))
            {
                breadCrump = customerString;
            }

            if (!string.IsNullOrWhiteSpace(productString))
            {
                breadCrump = string.IsNullOrWhiteSpace(breadCrump)
                    ? productString
                    : breadCrump + " > " + productString;
            }

            return breadCrump;
        }

        /// <summary>
        /// Builds one wrapper per discount valid at contextTimestamp, with allHeaders true so
        /// inherited group discounts are included. Each wrapper gets names and a breadcrumb, and
        /// the one effective discount is flagged. The lookup collections are resolved from services
        /// only when the caller did not pass them.
        /// </summary>
        public async Task<List<DiscountWrapper>> GetDiscountWrappers
        (
            DateTime contextTimestamp,
            ConditionWrapper<ICustomerTreeMember> customer,
            ConditionWrapper<IProductTreeMember> product,
            ObservableCollection<ConditionWrapper<ICustomerTreeMember>> customers = null,
            ObservableCollection<ConditionWrapper<IProductTreeMember>> productGroups = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            List<DiscountWrapper> result = new List<DiscountWrapper>();
            var netPrices =
                await LoadNetPriceDiscountsForProductTreeMember(customer, product, false, true,
                    contextTimestamp, cancellationToken);
            var percentalDiscounts =
                await LoadPercentalDiscountsForProductTreeMember(customer, product, false, true,
                    contextTimestamp, cancellationToken);


            customers = customers ?? await _customerService.GetCustomerOrderedByGroup();
            productGroups = productGroups ?? await MvvmCross.Mvx.IoCProvider.Resolve<IProductService>()
                                .GetProductWrappers();

            foreach (var discount in percentalDiscounts)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return result;
                }

                // ShowCustomerId is true whenever the selected member is not a plain Customer,
                // including when customer or its Item is null.
                var wrapper = new DiscountWrapper(discount)
                {
                    ProductId = ((PercentalDiscount) discount).ProductLocatorValue
                    , ShowCustomerId = !(customer?.Item is Customer)
                };

                // Names are resolved by matching IndividualsId against the customer list and the
                // locator value against the product wrappers. A missing match leaves an empty name
                // rather than dropping the wrapper.
                var group = customers.FirstOrDefault(item => item.Id == discount.IndividualsId);
                var productGroup = productGroups.FirstOrDefault(item => item.Id == wrapper.ProductId);

                var customerString = group != null ? group.Item.Name : string.Empty;
                var productString = productGroup != null ? productGroup.Title : string.Empty;

                wrapper.BreadCrump = GetBreadCrump(customerString, productString);
                wrapper.ProductName = productString;
                wrapper.IndividualsName = customerString;

                result.Add(wrapper);
            }

            foreach (var discount in netPrices)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return result;
                }
               
                var wrapper = new DiscountWrapper(discount) { ShowCustomerId = !(customer?.Item is Customer) };
                var group = customers.FirstOrDefault(item => item.Id == discount.IndividualsId);
                var articleId = ((NetPriceDiscount)discount).ArticleId;
                // Net prices carry only an ArticleId, so each one costs a separate article query
                // to get its name.
                var article = await MainConnection.GetItem<Article>(item => item.Id == articleId,cancellationToken: cancellationToken);
                wrapper.Article = article;

                var customerString = group?.Item != null ? group.Item.Name : string.Empty;
                var productString = article != null ? article.Name : string.Empty;

                wrapper.BreadCrump = GetBreadCrump(customerString, productString);
                wrapper.ProductName = productString;
                wrapper.IndividualsName = customerString;

                result.Add(wrapper);
            }

            // The collected discounts are passed in, so the effective choice is made without
            // querying again. Net prices beat percentals there.
            var effectiveDiscounts = await EffectiveCustomerDiscountForTreeMembers(
                customer,
                product, contextTimestamp, result.Select(item => item.Discount).ToList(), cancellationToken);

            if (effectiveDiscounts == null || !effectiveDiscounts.Any())
                return result;

            // Only the first effective discount is flagged, and the wrapper is matched by
            // ConditionNumber.
            var effectiveDiscount = effectiveDiscounts.FirstOrDefault();
            var effectiveWrapper =
                result.FirstOrDefault(item => item.Discount.ConditionNumber == effectiveDiscount.ConditionNumber);

            if (effectiveWrapper == null) return result;

            effectiveWrapper.EffectiveDiscount = true;

            return result;
        }


        /// <summary>
        /// Loads the customer tree, product wrappers and all articles up front. Each discount gets
        /// a wrapper with names, tier information and a breadcrumb, and overlapping periods can be
        /// reformatted. The result is ordered by From.
        /// </summary>
        public async Task<ObservableCollection<DiscountWrapper>> GetDiscountWrappersForCustomerAndProduct
        (ConditionWrapper<ICustomerTreeMember> customerTreeMember,
            ConditionWrapper<IProductTreeMember> productTreeMember, bool allSubGroups = false, bool allHeaders = false,
            bool formatPeriods = false, bool includeNetPrices = true,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var watch = Stopwatch.StartNew();
            var res = new List<DiscountWrapper>();

            var customerGroups = await _customerService.GetCustomerOrderedByGroup(null, true);
            var productService = Mvx.IoCProvider.Resolve<IProductService>();
            var articleService = Mvx.IoCProvider.Resolve<IArticleService>();
            var productGroups = await productService.GetProductWrappers();
            var articles = await articleService.GetAllArticles();

            // With allSubGroups the selected member is swapped for the instance from the freshly
            // loaded tree. If no Id matches, it becomes null, and the loaders then apply no
            // customer filter at all.
            if (allSubGroups && customerTreeMember != null)
            {
                customerTreeMember =
                    customerGroups.FirstOrDefault(item => item.Id == customerTreeMember.Id);
            }

            var discounts =
                await GetDiscountsForCustomerAndProduct(customerTreeMember, productTreeMember, allSubGroups,
                    allHeaders, includeNetPrices,
                    cancellationToken);

            foreach (var discount in discounts)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return res.ToObservableCollection();
                }


                var netPriceDiscount = discount as NetPriceDiscount;
                var percentalDiscount = discount as PercentalDiscount;

                var isScaled = false;
                var customerString = string.Empty;
                decimal? firstValue = null;
                var productString = string.Empty;
                var productId = string.Empty;
                Article article = null;

                if (netPriceDiscount != null)
                {
                    // A discount counts as scaled only with more than one tier. With a single tier
                    // its value can be shown directly.
                    isScaled = netPriceDiscount.Tiers != null && netPriceDiscount.Tiers.Count > 1;

                    // The first tier supplies the display value: PriceValue for a net price,
                    // Discount for a percental discount. With no tiers it stays null.
                    firstValue = netPriceDiscount.Tiers == null || !netPriceDiscount.Tiers.Any()
                        ? (decimal?)null
                        : netPriceDiscount.Tiers.FirstOrDefault().PriceValue;

                    article = articles.FirstOrDefault(item => item.Id == netPriceDiscount.ArticleId);
                    productString = article != null ? article.Name : string.Empty;
                    productId = article != null ? article.ProductId : string.Empty;
                }
                else if (percentalDiscount != null)
                {
                    isScaled = percentalDiscount.Tiers != null && percentalDiscount.Tiers.Count > 1;

                    firstValue = percentalDiscount.Tiers == null || !percentalDiscount.Tiers.Any()
                        ? (decimal?)null
                        : percentalDiscount.Tiers.FirstOrDefault().Discount;

                    var product = productGroups.FirstOrDefault(item => item.Id == percentalDiscount.ProductLocatorValue);

                    productString = product != null ? product.Title : string.Empty;
                    productId = product != null ? product.Id : string.Empty;
                }

                // The customer name is taken from Title here, while GetDiscountWrappers uses
                // Item.Name.
                var cGroup = customerGroups.FirstOrDefault(item => item.Id == discount.IndividualsId);

                customerString = cGroup != null ? cGroup.Title : string.Empty;


                // A discount that cannot be tied to both a customer entry and a product or article
                // is logged as a warning and left out of the result.
                if (string.IsNullOrWhiteSpace(customerString) ||
                    string.IsNullOrWhiteSpace(productString))
                {
                    Logger.Log("ACHTUNG! Discount customerId=" + discount.IndividualsId +
                               "; productId=" + productId + " konnte keinem Kunden(gruppe) oder Produkt zugeordnet werden. [customerString=" + customerString + ", productString=" + productString + "]", Severity.Warning);
                    continue;
                }

                var wrapper = new DiscountWrapper(discount)
                {
                    IsScaled = isScaled,
                    BreadCrump = GetBreadCrump(customerString, productString),
                    ProductName = productString,
                    IndividualsName = customerString,
                    ProductId = productId,
                    Article = article,
                    ShowCustomerId = !(customerTreeMember?.Item is Customer)
                };
                // SingleValue is set only for unscaled discounts that have a tier, through the
                // nullable decimal's ToString.
                if (!isScaled && firstValue != null)
                {
                    wrapper.SingleValue = firstValue.ToString();
                }

                res.Add(wrapper);
                firstValue = null;
                article = null;
            }

            
            // Splitting overlaps can add rows to res and remove rows from it, so the result is
            // reassigned.
            if (formatPeriods)
            {
                res = FormatPeriods(res);
            }

            watch.Stop();
            watch.Log();

            // Sorting happens after reformatting, so newly added segment rows land in date order.
            return res.OrderBy(item => item.From).ToObservableCollection();
        }

        /// <summary>
        /// Groups wrappers by customer and product or article, and handles only groups with more
        /// than one row. Inside a group, each row C is checked against the later rows D in From
        /// order. C ends the day before the first overlapping D starts. A segment copy of C covers
        /// the span after a D that ends inside C, up to the next D or C's own end. A row whose
        /// period becomes inverted is removed.
        /// </summary>
        List<DiscountWrapper> FormatPeriods(List<DiscountWrapper> res)
        {
            var toReformat =
                res.GroupBy(item => item.IndividualsId + "_" + item.ProductArticleIdentifier)
                    .Where(item => item.Count() > 1);

            foreach (var collection in toReformat)
            {
                var list = collection.OrderBy(item => item.From);
                var elementCount = list.Count();
                for (int i = 0; i < elementCount; i++)
                {
                    var currentC = list.ElementAt(i);
                    var cancel = false;
                    var hasBeenCut = false;
                    var finalChecked = false;

                    //check all following conditions
                    for (int j = i + 1; j < elementCount && !finalChecked; j++)
                    {
                        var currentD = list.ElementAt(j);
                        //D startet vor C-Ende
                        if (currentD.DiscountFrom.CompareTo(currentC.DiscountUntil) < 0)
                        {
                            if (!cancel)
                            {
                                // cancel is set once a segment has been created. After that, later
                                // overlapping rows no longer move C's manual end, so C keeps the
                                // cut made before that segment.
                                currentC.ManuallyUntil = currentD.DiscountFrom.AddDays(-1);
                            }

                            // When D starts on C's first day, the cut puts Until before From.
                            // Example: C.From 10 and D.DiscountFrom 10 give ManuallyUntil 9, and C
                            // is removed from res.
                            if (currentC.Until.CompareTo(currentC.From) < 0)
                            {
                                res.Remove(currentC);
                            }
                        }
                        else
                        {
                            // D starts at or after C's end, so it does not overlap C, and
                            // finalChecked ends the scan for this C.
                            finalChecked = true;
                            continue;
                        }

                        // If D runs to or past C's end, nothing of C remains after D, so no
                        // segment is made and the scan ends.
                        finalChecked = currentD.DiscountUntil.CompareTo(currentC.DiscountUntil) >= 0;
                        if (finalChecked || hasBeenCut)
                        {
                            continue;
                        }

                        // The row after D, if any, limits how far the resumed part of C may reach.
                        var nextD = j + 1 < elementCount ? list.ElementAt(j + 1) : null;

                        // The segment starts the day after D ends. It ends at C's DiscountUntil,
                        // or the day before the next D starts when that next row begins before C
                        // ends.
                        var startOfNew = currentD.DiscountUntil.AddDays(1);
                        var endOfNew = (nextD == null ||nextD.DiscountFrom.CompareTo(currentC.DiscountUntil) >= 0)
                            ? currentC.DiscountUntil
                            : nextD.DiscountFrom.AddDays(-1);

                        // An empty or reversed span resets the end to C's DiscountUntil and sets
                        // hasBeenCut, which stops any further segments for this C.
                        if (endOfNew.CompareTo(startOfNew) <= 0)
                        {
                            endOfNew = currentC.DiscountUntil;
                            hasBeenCut = true;
                        }

                        // A segment is only created when its end is strictly after its start, so a
                        // one-day span never gets a row. Example: C with DiscountUntil 31 and D
                        // with DiscountFrom 10 and DiscountUntil 15, with no next row: C's
                        // ManuallyUntil becomes 9 and a copy covers 16 to 31.
                        if (endOfNew.CompareTo(startOfNew) > 0)
                        {
                            // The copy is built from C with manual dates, and the two rows are
                            // linked to each other as segmented parts.
                            var newRow = new DiscountWrapper(currentC) { ManuallyFrom = startOfNew, ManuallyUntil = endOfNew };
                            currentC.AddSegmentedPart(newRow);
                            newRow.AddSegmentedPart(currentC);
                            cancel = true;
                            res.Add(newRow);
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// &amp;= evaluates its right side every time, so every discount is saved even after one
        /// fails. The result is false if any save failed.
        /// </summary>
        public async Task<bool> UpdatePercentalDiscounts(List<PercentalDiscount> discounts)
        {
            var success = true;

            foreach (var percentalDiscount in discounts)
            {
                success &= await UpdatePercentalDiscount(percentalDiscount);
            }

            return success;
        }

        /// <summary>
        /// Gives a temporary condition number: the district Id followed by a counter from user
        /// settings, zero-padded to 7 digits. Example: stored "41" and DistrictId "12" give 42 and
        /// "120000042". Returns null when IUserService cannot be resolved. A counter that is not an
        /// integer makes int.Parse throw.
        /// </summary>
        async Task<string> GenerateConditionTmpId()
        {
            
            if (!Mvx.IoCProvider.TryResolve(out IUserService userService))
            {
                Logger.Log("UserService konnte nicht aufgelöst werden!", Severity.Info);
                return null;
            }

            var settings = await userService.LoadSettings();
            // With no stored counter the count starts at "0", so the first number generated is 1.
            var number = settings.ConditionNumber ?? "0";
            var castedId = int.Parse(number) + 1;

            // The counter is saved before the number is used, so later calls get a new number even
            // if the discount save then fails.
            settings.ConditionNumber = castedId.ToString();
            await userService.SaveSettings(settings);

            //Format: DistrictId, padded number from local settings Id
            return userService.CurrentUser.DistrictId + castedId.ToString().PadLeft(7, '0');
        }

        /// <summary>
        /// Saves a percental discount and replaces all of its tiers. A blank condition number gets
        /// a generated one, the discount is marked for update sync, every stored tier with that
        /// number is deleted, the discount row is written, and the in-memory tiers are written
        /// back. Any exception is logged and reported as false.
        /// </summary>
        public async Task<bool> UpdatePercentalDiscount(PercentalDiscount discount)
        {
            var success = true;
            try
            {
                if (string.IsNullOrWhiteSpace(discount.ConditionNumber))
                {
                    discount.ConditionNumber = await GenerateConditionTmpId();
                }

                _synchronizationService.MarkForUpdate(discount);

                // Old tiers are deleted first, so tiers removed from the in-memory list do not
                // survive in the database.
                await RemoveAllPercentalTiersOfDiscount(discount.ConditionNumber);

                await MainConnection.UpdateItem(discount, false, false, true, false);

                // A discount without tiers is stored with no tier rows at all, since the old ones
                // were already deleted.
                if (discount.Tiers == null || !discount.Tiers.Any()) return success;

                foreach (var percentalDiscountTier in discount.Tiers)
                {
                    // Each tier is linked to the condition number, which may have been generated
                    // moments ago.
                    percentalDiscountTier.DiscountId = discount.ConditionNumber;
                }

                await MainConnection.UpdateItems(discount.Tiers, false, false, true, false);
            }
            catch (Exception e)
            {
                success = false;
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }

            return success;
        }

        /// <summary>
        /// Only percental and net price discounts are handled, anything else returns false. A row
        /// that was never synchronised is deleted with its tiers; any other row is kept and flagged
        /// Deleted, and marked for delete sync, so loaders filter it out.
        /// </summary>
        public async Task<bool> DeleteDiscount<T>(T discount) where T : class
        {
            if (!(discount is PercentalDiscount percentalDiscount) &&
                !(discount is NetPriceDiscount netPriceDiscount))
            {
                return false;
            }

            var success = true;
            // The result of MarkForDelete decides between removing the row and only flagging it.
            // Deleted is set on the object before either path, so the caller's instance already
            // reads as deleted.
            var delete = _synchronizationService.MarkForDelete((ISynchronizable)discount);
            ((IDiscount)discount).Deleted = true;

            try
            {
                if (delete && discount is PercentalDiscount percental)
                {
                    // The discount row is deleted before its tiers, which are found through its
                    // ConditionNumber.
                    await MainConnection.DeleteItem(percental);
                    await RemoveAllPercentalTiersOfDiscount(percental.ConditionNumber);
                }
                else if (delete && discount is NetPriceDiscount netPrice)
                {
                    await MainConnection.DeleteItem(netPrice);
                    await RemoveAllNetPriceTiersOfDiscount(netPrice.ConditionNumber);
                }
                else
                {
                    // Flags the row as Deleted in the database so it remains for delete sync.
                    await MainConnection.UpdateItem(discount, false, false, true, false);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);

                success = false;
            }

            return success;
        }

        /// <summary>
        /// Always reloads tiers, even if they are loaded. Returns true when the first tier starts
        /// at a MinItemCount of 0, which means the discount applies regardless of quantity and ends
        /// the priority cascade.
        /// </summary>
        async Task<bool> CheckTiers(NetPriceDiscount discount, CancellationToken cancellationToken = default(CancellationToken))
        {
            await discount.LoadTiers(MainConnection, cancellationToken);
            var firstTier = discount.Tiers?.FirstOrDefault();
            return firstTier != null && firstTier.MinItemCount == 0;
        }

        /// <summary>
        /// The percental version: true when the first tier needs a summed price of 0, so the
        /// discount always applies.
        /// </summary>
        async Task<bool> CheckTiers(PercentalDiscount discount, CancellationToken cancellationToken = default(CancellationToken))
        {
            await discount.LoadTiers(MainConnection, cancellationToken);
            var firstTier = discount.Tiers?.FirstOrDefault();
            return firstTier != null && firstTier.MinSummedPriceValue == 0;
        }

        /// <summary>
        /// Priority is subgroup, then group, then the customer's own discount, taking the first
        /// match at each level. A level is added only while no earlier pick applies from zero.
        /// Example: a subgroup discount with minimum 5 and a group one with minimum 0 give both, in
        /// that order, and the customer discount is skipped. An empty input gives an empty list.
        /// </summary>
        async Task<List<IDiscount>> ChooseEffectiveNetPriceDiscount(IList<NetPriceDiscount> discounts, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = new List<IDiscount>();
            bool cancel = false;

            var discount = discounts.FirstWithIndividualsKind(CustomerTreeMemberKind.SubGroup);
            if (discount != null)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithIndividualsKind(CustomerTreeMemberKind.Group);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithIndividualsKind(CustomerTreeMemberKind.Customer);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Seven customer and product kind pairs are tried in a fixed order, from the customer's
        /// own product discount down to a group's section discount. The cascade stops after the
        /// first pick whose first tier starts at zero. Discounts whose kind pair is not among the
        /// seven, such as subgroup with product, are never returned.
        /// </summary>
        async Task<List<IDiscount>> ChooseEffectivePercentalDiscount(
            IList<PercentalDiscount> discounts, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = new List<IDiscount>();
            var cancel = false;

            var discount = discounts.FirstWithKinds(CustomerTreeMemberKind.Customer, ProductTreeMemberKind.Product);
            if (discount != null)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithKinds(CustomerTreeMemberKind.Customer, ProductTreeMemberKind.Group);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithKinds(CustomerTreeMemberKind.SubGroup, ProductTreeMemberKind.Group);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithKinds(CustomerTreeMemberKind.Group, ProductTreeMemberKind.Group);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithKinds(CustomerTreeMemberKind.Customer, ProductTreeMemberKind.Section);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithKinds(CustomerTreeMemberKind.SubGroup, ProductTreeMemberKind.Section);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            discount = discounts.FirstWithKinds(CustomerTreeMemberKind.Group, ProductTreeMemberKind.Section);
            if (discount != null && !cancel)
            {
                result.Add(discount);
                cancel = await CheckTiers(discount, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Loads the rows of one discount type that are valid at the given instant, both ends
        /// included and compared in UTC. It keeps only those aimed at this customer, its subgroup
        /// or its group, matching each IndividualsKind with the corresponding Id.
        /// </summary>
        async Task<List<T>> FilteredTable<T>(
            DateTime contextTimestamp, Customer customer, CancellationToken cancellationToken = default) where T : class, IDiscount, new ()
        {
            contextTimestamp = contextTimestamp.ToUniversalTime();

            var table = await MainConnection.GetTable<T>(d =>
                d.ValidFrom <= contextTimestamp && d.ValidUntil >= contextTimestamp, cancellationToken: cancellationToken);

            return table.Where(d =>
            {
                return (d.IndividualsKind == CustomerTreeMemberKind.Customer && d.IndividualsId == customer.Id) ||
                       (d.IndividualsKind == CustomerTreeMemberKind.SubGroup && d.IndividualsId == customer.SubGroupId) ||
                       (d.IndividualsKind == CustomerTreeMemberKind.Group && d.IndividualsId == customer.GroupId);
            }).ToList();
        }

        /// <summary>
        /// Lists the locator levels of a product from the most specific up. With all false only the
        /// most specific present level is returned; with all true every present level is. Example:
        /// a locator with a product and a group gives [product], or [product, group] with all set.
        /// Returns null after a warning when no level exists.
        /// </summary>
        List<string> GetProductLocators(IProductTreeMember product, bool all)
        {
            var result = new List<string>();
            var locator = new ProductLocator(product.Id);

            var found = false;
            if (locator.HasProduct)
            {
                found = true;
                result.Add(locator.Product);
            }

            if (locator.HasSubGroup && (!found || all))
            {
                found = true;
                result.Add(locator.SubGroup);
            }

            if (locator.HasGroup && (!found || all))
            {
                found = true;
                result.Add(locator.Group);
            }

            if (locator.HasSection && (!found || all))
            {
                found = true;
                result.Add(locator.Section);
            }

            // A null list makes CheckProduct reject every discount, so the product filter then
            // leaves nothing.
            if (!found)
            {
                Logger.Log("Fehler mit Article " + product.Id, Severity.Warning);
                return null;
            }

            return result;
        }

        /// <summary>
        /// With a timestamp, only rows whose validity covers that day are kept, both ends
        /// inclusive. The comparison uses the start of the day converted to UTC, not the exact
        /// time. Without a timestamp every row is loaded. Rows flagged Deleted or pending deletion
        /// in sync are dropped.
        /// </summary>
        async Task<IEnumerable<NetPriceDiscount>> LoadNetPriceDiscounts(DateTime? contextTimestamp = null,
            bool loadTiers = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var watch = Stopwatch.StartNew();

            var netPrices = new List<NetPriceDiscount>();
            if (contextTimestamp != null)
            {
                var date = contextTimestamp.Value.Date.ToUniversalTime();

                netPrices = await MainConnection.GetTable<NetPriceDiscount>(
                    item => date >= item.ValidFrom && date <= item.ValidUntil, cancellationToken: cancellationToken);
            }
            else
            {
                netPrices = await MainConnection.GetTable<NetPriceDiscount>(cancellationToken: cancellationToken);
            }

            if (loadTiers)
            {
                foreach (var netPrice in netPrices)
                {
                    await netPrice.LoadTiers(MainConnection, cancellationToken);
                }
            }

            watch.Stop();
            watch.Log();

            // The deletion filter is a lazy Where, so it runs when the caller enumerates the
            // result.
            return netPrices.Where(item =>
                !_synchronizationService.CheckIfDeleted(item) && !item.Deleted);
        }

        /// <summary>
        /// Same loading and filtering as the net price version, for percental discounts. Tiers are
        /// loaded through the list extension when requested.
        /// </summary>
        async Task<IEnumerable<PercentalDiscount>> LoadPercentalDiscounts(DateTime? contextTimestamp = null,
            bool loadTiers = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var watch = Stopwatch.StartNew();

            List<PercentalDiscount> percentalDiscounts;
            if (contextTimestamp != null)
            {
                var date = contextTimestamp.Value.Date.ToUniversalTime();

                percentalDiscounts = await MainConnection.GetTable<PercentalDiscount>(
                    item => date >= item.ValidFrom && date <= item.ValidUntil, cancellationToken: cancellationToken);
            }
            else
            {
                percentalDiscounts =
                    await MainConnection.GetTable<PercentalDiscount>(cancellationToken: cancellationToken);
            }


            if (loadTiers)
            {
                await percentalDiscounts.LoadTiers(MainConnection, cancellationToken);
            }


            watch.Log();
            return percentalDiscounts
                .Where(item => !_synchronizationService.CheckIfDeleted(item) && !item.Deleted);
        }

        /// <summary>
        /// Filters net prices by product: only those whose article has a ProductId equal to the
        /// selected product's Id are kept, or starting with it when allSubGroups is set. Then it
        /// filters by customer Id, by its descendants when allSubGroups is set, and by its header
        /// chain when the selection is a Customer. With no customer it returns all product matches
        /// with tiers loaded.
        /// </summary>
        async Task<IEnumerable<IDiscount>> LoadNetPriceDiscountsForProductTreeMember(
            ConditionWrapper<ICustomerTreeMember> customer,
            ConditionWrapper<IProductTreeMember> product, bool allSubGroups = false, bool allHeaders = false,
            DateTime? contextTimestamp = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var watch = Stopwatch.StartNew();
            var netPrices = (await LoadNetPriceDiscounts(contextTimestamp, cancellationToken: cancellationToken)).ToList();

            if (product != null)
            {
                Expression<Func<Article, bool>> nullExp = item => item.ProductId != null;
                Expression<Func<Article, bool>> equalsExp = item => item.ProductId == product.Id;
                Expression<Func<Article, bool>> subGroupExp = item => item.ProductId.StartsWith(product.Id);
                // Prefix matching with StartsWith takes in every article below the selected
                // product node, not just the node itself.
                Expression<Func<Article, bool>> exp = allSubGroups ? subGroupExp : equalsExp;

                // nullExp keeps articles without a ProductId out of both the equality and the
                // prefix query.
                Expression<Func<Article, bool>> articleExp = nullExp.CombineAnd(exp);

                var articles = await MainConnection.GetTable(articleExp, cancellationToken: cancellationToken);

                //Where the discounts belongs to an article
                //which article is selected by the product (sub)tree
                netPrices = netPrices.Where(netPriceDiscount =>
                    articles.FirstOrDefault(item => item.Id == netPriceDiscount.ArticleId) != null).ToList();
            }


            if (customer == null)
            {
                await netPrices.LoadTiers(MainConnection);
                return netPrices;
            }

            var ids = new List<string> { customer.Id };
            if (allSubGroups)
            {
                ids.AddRange(customer.GetIds());
            }

            if (customer.Item is Customer)
            {
                // The walk starts at the customer itself, so its Id is added a second time. It
                // then climbs through each header, adding subgroup and group Ids so their
                // discounts count too.
                for (var group = customer; group != null; group = group.Header)
                {
                    ids.Add(group.Id);
                }
            }

            netPrices = netPrices.Where(item => ids.Contains(item.IndividualsId)).ToList();


            watch.Stop();
            watch.Log();

            netPrices = netPrices.Where(item => !_synchronizationService.CheckIfDeleted(item) && !item.Deleted).ToList();
            await netPrices.LoadTiers(MainConnection);


            return netPrices;
        }

        /// <summary>
        /// Filters percental discounts by product locator, using the selected level only or every
        /// level above it when allHeaders is set, with prefix matching when allSubGroups is set. It
        /// then narrows by customer Ids in the same way as the net price version. All filters are
        /// lazy Where clauses applied before tiers are loaded.
        /// </summary>
        async Task<IEnumerable<IDiscount>> LoadPercentalDiscountsForProductTreeMember(
            ConditionWrapper<ICustomerTreeMember> customer,
            ConditionWrapper<IProductTreeMember> product, bool allSubGroups = false, bool allHeaders = false,
            DateTime? contextTimestamp = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var watch = Stopwatch.StartNew();
            var percentalDiscounts = await LoadPercentalDiscounts(contextTimestamp, cancellationToken: cancellationToken);

            //filter by productid
            if (product != null)
            {
                var productLocators = GetProductLocators(product.Item, allHeaders);

                percentalDiscounts =
                    percentalDiscounts.Where(item => CheckProduct(item, productLocators, allSubGroups));
            }

            //filter by customerid
            if (customer == null)
            {
                await percentalDiscounts.LoadTiers(MainConnection, cancellationToken);

                return percentalDiscounts;
            }

            var ids = new List<string>();
            if (allSubGroups)
            {
                // With allSubGroups the Ids start from the member's own descendant list, and the
                // header walk below adds to that same list.
                ids = customer.GetIds();
            }

            if (customer.Item is Customer)
            {
                for (var group = customer; group != null; group = group.Header)
                {
                    ids.Add(group.Id);
                }
            }

            // An empty Id list, when allSubGroups is false and the member is not a Customer,
            // applies no customer filter at this step.
            if (ids.Any())
            {
                percentalDiscounts = percentalDiscounts.Where(item => ids.Contains(item.IndividualsId));
            }

            // With neither flag, only discounts placed directly on the selected member remain,
            // even though header Ids were collected above.
            if (!allSubGroups && !allHeaders)
            {
                percentalDiscounts = percentalDiscounts.Where(item => item.IndividualsId == customer.Id);
            }


            percentalDiscounts = percentalDiscounts.Where(item =>
                !_synchronizationService.CheckIfDeleted(item) && !item.Deleted);
            await percentalDiscounts.LoadTiers(MainConnection, cancellationToken);

            watch.Stop();
            watch.Log();

            return percentalDiscounts;
        }

        /// <summary>
        /// True when the discount's locator equals any of the given locators, or starts with one
        /// when allSubgroups is set. Example: with locators ["S1"] and allSubgroups set, "S1G2"
        /// matches. A null discount, locator value or list gives false.
        /// </summary>
        bool CheckProduct(PercentalDiscount item, List<string> productLocators, bool allSubgroups)
        {
            if (item == null || item.ProductLocatorValue == null || productLocators == null)
                return false;

            var cond = false;
            foreach (var productLocator in productLocators)
            {
                if (allSubgroups)
                {
                    cond |= item.ProductLocatorValue.StartsWith(productLocator);
                }
                else
                {
                    cond |= productLocator == item.ProductLocatorValue;
                }
            }

            return cond;
        }

        /// <summary>
        /// Net prices are tied to one article each, so an exact ArticleId match is enough after the
        /// customer and date filter.
        /// </summary>
        async Task<IEnumerable<NetPriceDiscount>> LoadNetPriceDiscountsForArticles(
            Customer customer, IEnumerable<BaseArticle> articles, DateTime contextTimestamp,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var articleIds = articles.Select(article => article.Id).ToList();

            var filteredTable = await FilteredTable<NetPriceDiscount>(
                contextTimestamp,
                customer, cancellationToken);


            return filteredTable.Where(d => articleIds.Contains(d.ArticleId));
        }

        /// <summary>
        /// Each article contributes its product, group and section locator strings, while articles
        /// without a ProductId contribute none. Percental discounts are kept only when their
        /// locator value equals one of these strings exactly.
        /// </summary>
        async Task<IList<PercentalDiscount>> LoadPercentalDiscountsForArticles(
            Customer customer, IEnumerable<BaseArticle> articles, DateTime contextTimestamp,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var productLocators = new List<string>();
            foreach (var locator in articles.Where(article => article.ProductId != null)
                .Select(article => new ProductLocator(article.ProductId)))
            {
                productLocators.Add(locator.Product);
                productLocators.Add(locator.Group);
                productLocators.Add(locator.Section);
            }

            var filteredTable = await FilteredTable<PercentalDiscount>(
                contextTimestamp,
                customer, cancellationToken);


            return filteredTable.Where(d => productLocators.Contains(d.ProductLocatorValue)).ToList();
        }

        /// <summary>
        /// With a null Id nothing is queried or deleted. Otherwise every percental tier whose
        /// DiscountId equals the condition number is removed.
        /// </summary>
        async Task RemoveAllPercentalTiersOfDiscount(string discountId)
        {
            if (discountId == null) return;

            var tiers = await MainConnection
                .GetTable<PercentalDiscountTier>(item => item.DiscountId == discountId);

            await MainConnection.DeleteItems(tiers);
        }

        /// <summary>
        /// Net price counterpart: deletes every net price tier linked to the condition number, and
        /// does nothing for a null Id.
        /// </summary>
        async Task RemoveAllNetPriceTiersOfDiscount(string discountId)
        {
            if (discountId == null) return;

            var tiers = await MainConnection
                .GetTable<NetPriceDiscountTier>(item => item.DiscountId == discountId);

            await MainConnection.DeleteItems(tiers);
        }
    }
}

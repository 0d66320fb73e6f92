/*
 * Loads articles, sales states, prices, favourite links and customer discounts from the local
 * SQLite database through MainConnection and shapes them into lists for article and order views.
 * GetAllArticles attaches each article's date-dependent sales state and favourite user, and
 * GetArticleTemplates builds on it, adding material groups, section headers and prices to produce
 * one flat collection of headers followed by their rows. The order list methods wrap articles in
 * ShoppingCartItem objects priced by PriceForArticle and attach discounts from the customer
 * condition service. Favourites are ArticleUserAllocation rows pairing an article id with a user's
 * DistrictId, and every favourite query here filters on that pair.
 */
namespace MisaNor.Core.Services.Articles
{
	using global::System;
	using global::System.Linq;
	using global::System.Collections.Generic;
	using global::System.Collections.ObjectModel;
	using global::System.Threading;
	using global::System.Threading.Tasks;

	using NodaMoney;

	using SQLite;
	using SQLiteNetExtensionsAsync.Extensions;

	using Prinonor.Common.Debugging;
	using Prinonor.Common.Sqlite.Services;
	using Extensions;

	using Models.Articles;
	using Models.Orders;
	using Models.Users;
	using Models.Products;
	using Models.Materials;
	using Models.Reports;
	using Models.Customers;
	using Models.CustomerConditions;

	using Wrapper.Articles;
	using Wrapper.Orders;
	using Wrapper.Orders.Detail;

	using Services.Users;
	using Services.Products;
	using Services.Materials;
	using Services.CustomerConditions;
	
	/// <summary>
	/// Stateless apart from the injected services; each call reads fresh tables from
	/// MainConnection, which is provided by the DatabaseAware base class from the connection
	/// service passed to the constructor.
	/// </summary>
	public class ArticleService : DatabaseAware, IArticleService
	{
		#region ctor

		/// <summary>
		/// Supplies the effective customer discounts per article used by both order list builders.
		/// </summary>
		private readonly ICustomerConditionService _customerConditionService;
		/// <summary>
		/// Source of CurrentUser and CurrentMinorUser, whose DistrictId is the key for favourite
		/// allocations.
		/// </summary>
		private readonly IUserService _userService;

		/// <summary>
		/// The connection service goes to the base class; the two services are only stored for
		/// later calls.
		/// </summary>
		public ArticleService(IDatabaseConnectionService connectionService,
                              ICustomerConditionService customerConditionService,
                              IUserService userService) : base(connectionService)
		{
			_customerConditionService = customerConditionService;
			_userService = userService;
		}
		#endregion

		public List<Article> PendingArticles { get; set; }

		public async Task<List<Article>> GetAllArticles()
		{

			// Stopwatch here is the type from Prinonor.Common.Debugging, which offers Log();
			// StartNew starts it immediately.
			Stopwatch watch = Stopwatch.StartNew();
			
			// The whole Article table is loaded, and SalesState is loaded once below, so the loop
			// does lookups in memory instead of one query per article.
			List<Article> list = await MainConnection.GetTable<Article>();

            List<SalesState> salesStates = await MainConnection.GetTable<SalesState>();
            // Only allocations whose UserId equals the current user's DistrictId are loaded, so
            // favourite marks below are for that user alone.
            List<ArticleUserAllocation> allocations = await MainConnection.GetTable<ArticleUserAllocation>(item => item.UserId == _userService.CurrentUser.DistrictId);

            foreach (var article in list)
			{
                bool notYetValid = false;
                // Articles without a valid SalesStateDate skip the check and keep notYetValid
                // false, so they always get their own SalesStateId.
                if (article.SalesStateDate.IsValid())
                {
                    DateTime now = DateTime.Now;
                    now = now.Date;
                    // Both sides are reduced to dates, so the time of day plays no part. Example:
                    // if SalesStateDate falls tomorrow, CompareTo returns a negative value and the
                    // state is not yet in force; on that day itself the result is 0 and the
                    // article's own state applies.
                    notYetValid = now.CompareTo(article.SalesStateDate.Date) < 0;
                }

                // A not-yet-valid article gets the sales state entry keyed by an empty Id instead
                // of its own; if no entry matches, SalesState becomes null.
                article.SalesState = notYetValid
                    ? salesStates.FirstOrDefault(item => item.Id == string.Empty)
                    : salesStates.FirstOrDefault(item => item.Id == article.SalesStateId);
                
                if (allocations.Exists(item => item.ArticleId == article.Id))
                {
                    // Users is replaced with a one-item list holding only the current user;
                    // articles without an allocation keep whatever Users they had.
                    article.Users = new List<User> {_userService.CurrentUser};
                }
            }

			// Sorting by MaterialGroupId then MaterialPositionNumber gives callers the catalogue
			// order regardless of table order.
			list = list.OrderBy(r => r.MaterialGroupId).ThenBy(r => r.MaterialPositionNumber).ToList();
			watch.Log();
			return list;
		}

		/// <summary>
		/// Builds a flat list in which each ArticleHeader is followed by its ArticleWrapper rows;
		/// collapsed sets IsOpen false on the headers. The all parameter is not read here.
		/// </summary>
		public async Task<ObservableCollection<ArticleTemplate>> GetArticleTemplates(bool all = true, bool collapsed = false)
		{
			var watch = new Stopwatch();
			watch.Start();

			List<Article> articles = await GetAllArticles();
			// An empty or missing article list ends early with an empty collection, so no header
			// is ever produced for it.
			if (articles == null || articles.Count == 0) return new ObservableCollection<ArticleTemplate>();

			//nonProducedArticles will be ordered by ProductId and ArticleId
			List<Article> nonProducedArticles = articles.Where(item => item.SalesStateId != null && item.SalesStateId.ToLower().Equals("p")).ToList();
			// SalesStateId is lower-cased before comparing, so both "P" and "p" mark an article
			// for the closing section.
			nonProducedArticles = nonProducedArticles.OrderBy(npa => npa.ProductId).ThenBy(npa => npa.Id).ToList();
			// Articles without a MaterialGroupId are dropped from the section part; an article
			// with state p and a group appears both in its section and under the closing header.
			articles = articles.Where(item => item.MaterialGroupId != null).ToList();

            List<MaterialGroup> materialGroups = await MainConnection.GetTable<MaterialGroup>();
            List<SalesState> salesStates = await MainConnection.GetTable<SalesState>(); 
            
			var articleTemplates = new ObservableCollection<ArticleTemplate>();

			List<NetPriceDuration> netPrices = await MainConnection.GetTable<NetPriceDuration>();
            List<GrossPriceDuration> grossPrices = await MainConnection.GetTable<GrossPriceDuration>();
            List<RecommendedRetailPriceDuration> recommendedPrices = await MainConnection.GetTable<RecommendedRetailPriceDuration>();
            // A minor user, when set, takes the place of the current user for the favourite flags.
            User favouriteUser = _userService.CurrentMinorUser ?? _userService.CurrentUser;
            List<ArticleUserAllocation> favouriteAllocations = await MainConnection.GetTable<ArticleUserAllocation>(item => item.UserId == favouriteUser.DistrictId);

            foreach (Article article in articles)
			{
				article.MaterialGroup = materialGroups.FirstOrDefault(item => item.Id == article.MaterialGroupId);
                // The sales state is the date-dependent one that GetAllArticles chose.
            }

            // For articles in the closing section the stored sales state replaces the
            // date-dependent one chosen by GetAllArticles.
            foreach (Article nonProducedArticle in nonProducedArticles)
            {
                nonProducedArticle.SalesState = salesStates.FirstOrDefault(item => item.Id == nonProducedArticle.SalesStateId);
            }

			//group articles by MaterialSection Id
			List<IGrouping<string, Article>> groupBySection = articles.GroupBy(item => item.MaterialGroup?.MaterialSectionId).ToList();
			// Articles whose MaterialGroup lookup found nothing fall under a null section key, for
			// which CreateHeaderForMaterialSection returns null.
			foreach (var section in groupBySection)
			{
                //create section header for articles of this material section
                ArticleHeader header = await CreateHeaderForMaterialSection(section.Key);

                // The null check guards IsOpen only; the header value is still added and used as
                // Header for the rows.
                if (header != null) header.IsOpen = !collapsed;
				articleTemplates.Add(header);

				// Rows within a section are ordered by article Id, replacing the position order
				// from GetAllArticles.
				var sectionArticles = section.OrderBy(item => item.Id);

				foreach (Article sectionArticle in sectionArticles)
				{
                    bool isFavourite = favouriteAllocations.Exists(item => item.ArticleId == sectionArticle.Id);

					// The three price lists were loaded once above, so GetPriceForArticle filters
					// in memory per article and uses today's date.
					Money netPrice = GetPriceForArticle(sectionArticle, netPrices);
					Money grossPrice = GetPriceForArticle(sectionArticle, grossPrices);
					Money recommendedPrice = GetPriceForArticle(sectionArticle, recommendedPrices);

					var articleWrapper = new ArticleWrapper
					{
                        BaseArticle = sectionArticle,
						ValidRetailPrice = recommendedPrice,
						ValidGrossPrice = grossPrice,
                        ValidNetPrice = netPrice,
						Header = header,
                        IsFavorite = isFavourite,
					};
					articleTemplates.Add(articleWrapper);
				}
			}

			//add "Produktion eingestellt" last
			var nonProductionHeader = new ArticleHeader("Produktion eingestellt");
			// This header is always added, even when no article has state p, so it ends every
			// non-empty result.
			articleTemplates.Add(nonProductionHeader);

			foreach (Article nonProducedArticle in nonProducedArticles)
			{
				// Setting IsOpen inside the loop means it only changes when at least one
				// discontinued article exists.
				nonProductionHeader.IsOpen = !collapsed;
                bool isFavourite = favouriteAllocations.Exists(item => item.ArticleId == nonProducedArticle.Id);
                
				Money netPrice = GetPriceForArticle(nonProducedArticle, netPrices);
				Money grossPrice = GetPriceForArticle(nonProducedArticle, grossPrices);
				Money recommendedPrice = GetPriceForArticle(nonProducedArticle, recommendedPrices);
				
				var articleWrapper = new ArticleWrapper()
				{
                    BaseArticle = nonProducedArticle,
					ValidRetailPrice = recommendedPrice,
					ValidGrossPrice = grossPrice,
					ValidNetPrice = netPrice,
					Header = nonProductionHeader,
                    IsFavorite = isFavourite,
				};
					
				articleTemplates.Add(articleWrapper);
			}

			watch.Stop();
			watch.Log();
			return articleTemplates;
		}

		/// <summary>
		/// Filters the Article table by group, material use and, when filterArticle is set, drops
		/// articles whose SalesStateId is exactly "P" (no case folding here, unlike
		/// GetArticleTemplates).
		/// </summary>
		public async Task<List<Article>> GetArticlesByMaterialGroup(MaterialGroup group, string materialUseIdentifier = null, bool filterArticle = false)
		{
			List<Article> result = await MainConnection.GetTable<Article>();

			if (group != null)
			{
                result = result.Where(item => item.MaterialGroupId == group.Id).ToList();
            }
				

			if (!string.IsNullOrEmpty(materialUseIdentifier))
			{
				// MaterialIdentifier is compared with Equals, so case must match exactly.
				result = result.Where(article => article.MaterialIdentifier.Equals(materialUseIdentifier)).ToList();
			}

			if (filterArticle) result = result.Where(item => item.SalesStateId != "P").ToList();

            
			// For a favourite group with articles, all filters above are discarded and the group's
			// own list is returned instead.
			if (group != null && group.IsFavoriteGroup && group.Articles != null && group.Articles.Count > 0)
			{
				result = group.Articles;
			}

            // Sorts in place, so when the favourite branch ran, group.Articles itself is
            // reordered. A missing MaterialPositionNumber counts as 0, so such articles sort
            // before position 1.
            result.Sort((a, b) =>
            {
                int posA = 0;
                int posB = 0;
                if (a.MaterialPositionNumber.HasValue)
                    posA = (int)a.MaterialPositionNumber;
                if (b.MaterialPositionNumber.HasValue)
                    posB = (int)b.MaterialPositionNumber;
                return posA - posB;
            });

            return result;
		}

		/// <summary>
		/// Loads the tier tables for every percental and net price discount of each order article;
		/// other items pass through. The returned collection is new but holds the same item
		/// instances in the same order.
		/// </summary>
		public async Task<ObservableCollection<OrderListTemplate>> GetAllDiscounts(ObservableCollection<OrderListTemplate> items)
		{
			if (items == null) return new ObservableCollection<OrderListTemplate>();

			var result = new ObservableCollection<OrderListTemplate>();
			foreach (OrderListTemplate item in items)
			{
				if (!(item is OrderListArticle article))
				{
					result.Add(item);
					continue;
				}

				if (article.ShoppingCartItem != null && article.ShoppingCartItem.Discounts != null)
				{
					foreach (var discount in article.ShoppingCartItem.Discounts)
					{
						// A discount may match both type checks only if its type derives from
						// both; each match triggers its own LoadTiers call.
						if (discount is PercentalDiscount percentalDiscount)
							await percentalDiscount.LoadTiers(MainConnection);
						
						if (discount is NetPriceDiscount netDiscount)
                            await netDiscount.LoadTiers(MainConnection);
					}
				}
				result.Add(article);
			}

			return result;
		}

		public async Task<ObservableCollection<OrderListTemplate>> CalculateAllDiscounts(ObservableCollection<OrderListTemplate> items, DateTime date)
		{
			if (items == null) return new ObservableCollection<OrderListTemplate>();

			var result = new ObservableCollection<OrderListTemplate>();

			// The full list of order articles is passed for each single article, so a calculation
			// can see the other positions of the same order.
			var articles = items.OfType<OrderListArticle>().ToList();
			foreach (OrderListTemplate item in items)
			{
				if (!(item is OrderListArticle article))
				{
					result.Add(item);
                    continue;
				}

				//only change discounts
				ObservableCollection<OrderListArticle> changed = await CalculateArticleDisount(article, articles, date);
				// A null result keeps the original article; otherwise the first entry of the
				// returned collection replaces it.
				OrderListArticle newArticle = changed != null ? changed[0] : article;
				result.Add(newArticle);
			}

			return result;
		}

		public async Task<ObservableCollection<OrderListArticle>> CalculateArticleDisount(OrderListArticle article, List<OrderListArticle> allArticles, DateTime date)
		{
			return null;
		}


		public async Task<ObservableCollection<OrderListArticle>> GetOrderListTemplatesByMaterialGroup(MaterialGroup group, 
                                                                                                       DateTime time = default,
                                                                                                       Customer customer = null, 
                                                                                                       bool filterArticles = false,
                                                                                                       CancellationToken cancellationToken = default)
		{
			// When group has an Articles list, even an empty one, it is used as is and
			// filterArticles has no effect; only a null group or null list triggers a table read.
			List<Article> articles = group?.Articles ?? await GetArticlesByMaterialGroup(group,"", filterArticles);

			// Null MaterialPositionNumber values compare as false, so articles without a position
			// are excluded along with those at 0 or below.
			articles = articles.Where(item => item.MaterialPositionNumber > 0).ToList();

			var result = new ObservableCollection<OrderListArticle>();

            IDictionary<BaseArticle, List<IDiscount>> discounts = new Dictionary<BaseArticle, List<IDiscount>>();
            if (customer != null && group != null)
            {
                // Discounts are fetched only when both customer and group are given; otherwise the
                // empty dictionary leaves every cart without discounts.
                discounts = await _customerConditionService.EffectiveCustomerDiscountForArticles(customer, articles, time, cancellationToken);
            }

            List<SalesState> salesStates = await MainConnection.GetTable<SalesState>();
            
			foreach (Article article in articles)
			{
				// Cancellation is checked once per article and returns the rows built so far
				// rather than throwing.
				if (cancellationToken.IsCancellationRequested)
				{
					Logger.Info("cancelled");
					return result;
				}
				
                discounts.TryGetValue(article, out List<IDiscount> articleDiscounts);

                // Each PriceForArticle call queries its price table again, so this loop issues two
                // queries per article.
                Money grossPrice = await PriceForArticle<GrossPriceDuration>(article, time);
                Money netPrice = await PriceForArticle<NetPriceDuration>(article, time);

                article.SalesState = salesStates.FirstOrDefault(item => item.Id == article.SalesStateId);

                var cart = new ShoppingCartItem
                {
                    Article = article,
                    ArticleId = article.Id,
                    ManualNetPrice = Money.Euro(-8.88),
                    ManualPercentalDiscount = null,
                    GrossPrice = grossPrice,
                    NetPrice = netPrice,
                };
                // Without a discount entry the cart keeps the Discounts value set by its own
                // initialisation.
                if (articleDiscounts != null)
                {
                    cart.Discounts = articleDiscounts;
                }

                result.Add(new OrderListArticle(cart));

                articleDiscounts = null;
            }

            return result;
		}

		public async Task<ObservableCollection<OrderListArticle>> GetOrderListTemplatesByShoppingCartItems(List<ShoppingCartItem> items, 
                                                                                                            DateTime time,
                                                                                                            Customer customer = null)
		{
			// Unlike the other builders, a null or empty input returns null rather than an empty
			// collection.
			if (items == null || items.Count == 0) return null;

			// Items without an Article are left out of the discount query and skipped in the loop
			// below.
			var articles = items.Where(item => item.Article != null).Select(item => item.Article).ToList();

			var result = new ObservableCollection<OrderListArticle>();

            IDictionary<BaseArticle, List<IDiscount>> discounts = new Dictionary<BaseArticle, List<IDiscount>>();
            if (customer != null)
            {
                discounts = await _customerConditionService.EffectiveCustomerDiscountForArticles(customer, articles, time);
            }
            
			foreach (ShoppingCartItem shoppingCartItem in items)
			{
				Article article = shoppingCartItem.Article;
				if (article == null) continue;

                // Items with IgnoreConditions keep their existing prices and discounts and are
                // wrapped unchanged.
                if (!shoppingCartItem.IgnoreConditions)
                {
                    Money grossPrice = await PriceForArticle<GrossPriceDuration>(article, time);
                    Money netPrice = await PriceForArticle<NetPriceDuration>(article, time);

                    discounts.TryGetValue(article, out List<IDiscount> articleDiscounts);
                    if (articleDiscounts != null)
                    {
                        shoppingCartItem.Discounts = articleDiscounts;
                    }

                    shoppingCartItem.GrossPrice = grossPrice;
                    shoppingCartItem.NetPrice = netPrice;

                    articleDiscounts = null;
                }
                
                result.Add(new OrderListArticle(shoppingCartItem));
			}

			// The result is ordered by Group then MaterialPositionNumber, not by the order of the
			// incoming items.
			return result.OrderBy(item => item.Group)
                            .ThenBy(item => item.MaterialPositionNumber)
                            .ToObservableCollection();
		}

		/// <summary>
		/// Walks the chain Product, SubGroup, Group, Section, attaching each link; the first
		/// missing link is logged and the article is returned with only the links found so far.
		/// </summary>
		public async Task<Article> GetArticleById(string id)
		{
			// A missing article is the only case that returns null; every later gap still returns
			// the article.
			Article article = await MainConnection.GetItem<Article>(item => item.Id == id);
			if (article == null)
			{
				Logger.Log($"article mit id={id} lokal nicht vorhanden", Severity.Warning);
				return null;
			}

			article.Product = await MainConnection.GetItem<Product>(item => item.Id == article.ProductId);
			if (article.Product == null)
			{
				Logger.Log($"article.Id={id}; product.Id={article.ProductId}; lokal nicht vorhanden", Severity.Warning);
				return article;
			}

			article.Product.SubGroup =
				await MainConnection.GetItem<ProductSubGroup>(item => item.Id == article.Product.SubGroupId);
			if (article.Product.SubGroup == null)
			{
				Logger.Log($"article.Id={id}; product.Id={article.ProductId}; subGroupId={article.Product.SubGroupId} lokal nicht vorhanden", Severity.Warning);
				return article;
			}

			article.Product.SubGroup.Group = await MainConnection.GetItem<ProductGroup>(item => item.Id == article.Product.SubGroup.GroupId);
			if (article.Product.SubGroup.Group == null)
			{
				Logger.Log($"article.Id={id}; product.Id={article.ProductId}; subGroupId={article.Product.SubGroupId}; Group={article.Product.SubGroup.GroupId} lokal nicht vorhanden", Severity.Warning);
				return article;
			}

			// The section is assigned without a check, so it may be null on a returned article.
			article.Product.SubGroup.Group.Section = await MainConnection.GetItem<ProductSection>(item => item.Id == article.Product.SubGroup.Group.SectionId);

			return article;
		}

		/// <summary>
		/// Links the article and user in memory, then stores an ArticleUserAllocation unless one
		/// already exists for the pair.
		/// </summary>
		public async Task MarkArticleAsFavourite(Article article, User user)
		{
			if ((article == null) || (user == null))
			{
				Logger.Log($"Achtung mindestens einer gleich null! Article={article}; User={user}", Severity.Warning);
				return;
			}

			// Both in-memory lists are updated before the database check, so they change even when
			// the early return below is taken.
			article.Users.Add(user);
			user.Articles.Add(article);

            ArticleUserAllocation localFav = await MainConnection.GetItem<ArticleUserAllocation>(item => item.ArticleId == article.Id && item.UserId == user.DistrictId);
			if (localFav != null)
			{
				Logger.Log($"Favoritenbeziehung zwischen Article={article.Id} und User={user.DistrictId} existiert schon.", Severity.Info);
                return;
			}

            // The user and article are marked dirty only when a new allocation is about to be
            // written.
            MainConnection.MarkAsDirty(user);
            MainConnection.MarkAsDirty(article);
            
            var allocation = new ArticleUserAllocation {ArticleId = article.Id, UserId = user.DistrictId};
				
            // The new allocation is written through UpdateItem; no other write is made here.
            await MainConnection.UpdateItem(allocation);
		}
        
		/// <summary>
		/// Removes the stored allocation for the pair; the in-memory Users and Articles lists are
		/// not changed here.
		/// </summary>
		public async Task DeleteArticleAsFavourite(Article article, User user)
		{
			if ((article == null) || (user == null))
			{
				Logger.Log($"Achtung mindestens einer gleich null! Article={article}; User={user}", Severity.Warning);
				return;
			}

			// Marking as dirty happens before the lookup, so it takes place even when no
			// allocation exists.
			MainConnection.MarkAsDirty(user);
            MainConnection.MarkAsDirty(article);
            
			ArticleUserAllocation allocation = await MainConnection.GetItem<ArticleUserAllocation>(item => item.ArticleId == article.Id && item.UserId == user.DistrictId);
			if (allocation == null)
			{
				Logger.Log("Achtung allocation == null", Severity.Warning);
				return;
			}

            await MainConnection.DeleteItem(allocation);
		}

        public async Task<List<Article>> GetAllFavouriteArticlesInSection(string sectionId)
        {
            List<Article> allArticles = await GetAllFavouriteArticles();
            // Each favourite's MaterialGroupId is turned into a MaterialLocator and kept only when
            // its Section equals sectionId.
            return allArticles.Where(item => new MaterialLocator(item.MaterialGroupId).Section.Equals(sectionId)).ToList();
        }
        
        public async Task<List<Article>> GetAllFavouriteArticles()
		{
			User user = _userService.CurrentUser;

			// Favourites of the current user only, ignoring CurrentMinorUser, unlike the flags in
			// GetArticleTemplates.
			List<ArticleUserAllocation> favArticleAllocations = await MainConnection.GetTable<ArticleUserAllocation>(item => item.UserId == user.DistrictId);
			IEnumerable<string> favArticles = favArticleAllocations.Select(item => item.ArticleId);

            return await MainConnection.GetTable<Article>(item => favArticles.Contains(item.Id));
		}
        
        /// <summary>
        /// Loads all price rows of type T for the article and returns the amount of the matching
        /// row, or 0 euro when the article is null or no row covers the date.
        /// </summary>
        public async Task<Money> PriceForArticle<T>(BaseArticle article, DateTime? timestamp = default) where T:PriceDuration, new()
        {
            if (article == null)
            {
                Logger.Log("Article == null", Severity.Debug);
                return Money.Euro(0);
            }
            
            DateTime date = timestamp ?? DateTime.Now;
            // Only the date part counts, so a price valid until a given day still applies at any
            // hour of that day.
            date = date.Date;

            List<T> prices = await MainConnection.GetTable<T>(item => item.BaseArticleId == article.Id);
            // Highest DocNum first: if rows with DocNum 7 and 5 both cover the date, the bounds
            // are inclusive on both ends and the row with DocNum 7 is returned.
            prices = prices.OrderByDescending(item => item.DocNum).ToList();
            T price = prices?.FirstOrDefault(item => date.CompareTo(item.ValidFrom.Date) >= 0 && date.CompareTo(item.ValidUntil.Date) <= 0);
            return price?.Amount ?? Money.Euro(0);
        }

        /// <summary>
        /// Same selection as PriceForArticle but on a list already loaded by the caller, so no
        /// database query is made per article.
        /// </summary>
        private Money GetPriceForArticle<T>(BaseArticle article, List<T> prices, DateTime? timestamp = default) where T:PriceDuration
        {
            if (article == null)
            {
                Logger.Log("Article == null", Severity.Debug);
                return Money.Euro(0);
            }

            DateTime date = timestamp ?? DateTime.Now;
            date = date.Date;

            // Reassigning the parameter only replaces the local reference; the caller's list is
            // left as it was.
            prices = prices.Where(item => item.BaseArticleId == article.Id)?.OrderByDescending(item => item.DocNum).ToList();
            T price = prices?.FirstOrDefault(item => date.CompareTo(item.ValidFrom.Date) >= 0 && date.CompareTo(item.ValidUntil.Date) <= 0);
            return price?.Amount ?? Money.Euro(0);
        }

        /// <summary>
        /// Returns a header named after the material section, or null for a blank id or when no
        /// section with that id is found.
        /// </summary>
        private async Task<ArticleHeader> CreateHeaderForMaterialSection(string materialSectionId)
        {
            if (string.IsNullOrWhiteSpace(materialSectionId)) return null;

            // Sections are loaded with their children, though only the first match's Name is used.
            List<MaterialSection> materialSections = await MainConnection.GetAllWithChildrenAsync<MaterialSection>(section => section.Id.Equals(materialSectionId));

            return materialSections != null && materialSections.Count > 0
                ? new ArticleHeader(materialSections.FirstOrDefault().Name)
                : null;
        }
    }
}

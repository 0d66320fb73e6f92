/*
 * Declares the article service used when ordering. It loads articles and templates, builds order
 * list entries from material groups or shopping cart items, and calculates discounts for a given
 * date. It also manages a user's favourite articles and looks up prices. Order list results come
 * back as ObservableCollection values, while plain lookups return List values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Orders.Detail;
using NodaMoney;

namespace MisaNor.Core.Services.Articles
{
    public interface IArticleService
    {
        /// <summary>
        /// Settable list of articles held on the service itself, apart from the async queries.
        /// </summary>
        List<Article> PendingArticles { get; set; }
        Task<List<Article>> GetAllArticles();
        Task<ObservableCollection<ArticleTemplate>> GetArticleTemplates(bool all = true, bool collapsed = false);
        Task<List<Article>> GetArticlesByMaterialGroup(MaterialGroup @group, string materialUseIdentifier = null, bool filterArticle = false);

        /// <summary>
        /// Takes the order list templates together with a date, and returns a collection of
        /// templates with discounts calculated for that date.
        /// </summary>
        Task<ObservableCollection<OrderListTemplate>> CalculateAllDiscounts(ObservableCollection<OrderListTemplate> articles,
            DateTime date);

        Task<ObservableCollection<OrderListTemplate>> GetAllDiscounts(ObservableCollection<OrderListTemplate> items);

        /// <summary>
        /// Receives the single article, the full list of order list articles and the date, and
        /// returns a collection of order list articles.
        /// </summary>
        Task<ObservableCollection<OrderListArticle>> CalculateArticleDisount(OrderListArticle article,
            List<OrderListArticle> allArticles, DateTime date);

        /// <summary>
        /// customer and filterArticles are optional, and cancellationToken lets a caller cancel the
        /// lookup, which can be long.
        /// </summary>
        Task<ObservableCollection<OrderListArticle>> GetOrderListTemplatesByMaterialGroup(
           MaterialGroup group, DateTime time, Customer customer = null, bool filterArticles = false, CancellationToken cancellationToken = default(CancellationToken));

        Task<ObservableCollection<OrderListArticle>> GetOrderListTemplatesByShoppingCartItems(List<ShoppingCartItem> items, DateTime time, Customer customer = null);

        Task<Article> GetArticleById(string id);

        /// <summary>
        /// Favourites are kept per user, so marking and deleting both need the user as well as the
        /// article.
        /// </summary>
        Task MarkArticleAsFavourite(Article article, User user);

        Task DeleteArticleAsFavourite(Article article, User user);

        Task<List<Article>> GetAllFavouriteArticlesInSection(string sectionId);

        Task<List<Article>> GetAllFavouriteArticles();

        /// <summary>
        /// T selects the PriceDuration subtype to price by and must have a parameterless
        /// constructor. timestamp is optional and may be null.
        /// </summary>
        Task<Money> PriceForArticle<T>(BaseArticle article, DateTime? timestamp = null) where T : PriceDuration, new();
    }
}

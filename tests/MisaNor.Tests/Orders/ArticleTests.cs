/*
 * Tests the article list and the article detail, both reached through OpenFirstArticle, which
 * opens the Artikelübersicht tile, searches and clicks the first article. The first test marks
 * that article as a favourite in the detail, checks the stored ArticleUserAllocation, then goes
 * back, clears the search and filters the list to favourites. The second starts from the same
 * detail and opens its purchase history, its conditions screen and the next article in turn, going
 * back after each of the first two.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.ArticleManagement;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.ViewModels.CustomerConditions;
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Tests.Session;
using NodaMoney;
using Xunit;

namespace MisaNor.Tests.Orders
{
    /// <summary>
    /// Jobs 18–20: the article list (tile "Artikelübersicht") with its search and favourites
    /// filter, the article detail with its neighbours, price and favourite, and the purchase
    /// history it leads to.
    /// </summary>
    [Collection("Host")]
    public class ArticleTests
    {
        /// <summary>
        /// OfType drops any item in ArticleTemplates that is not an ArticleWrapper, and the ids
        /// keep the list's order.
        /// </summary>
        private static IEnumerable<string> Articles(ArticleManagementViewModel list) =>
            list.ArticleTemplates.OfType<ArticleWrapper>().Select(article => article.BaseArticle.Id);

        /// <summary>
        /// The article list, searched as its search box does, and a click on the first article.
        /// </summary>
        private static async Task<(ArticleManagementViewModel, ArticleDetailViewModel)> OpenFirstArticle(AppSession session, string search)
        {
            session.WithArticleDetailView();
            var list = await session.OpenTile<ArticleManagementViewModel>("Artikelübersicht");
            await session.Do(() => list.FilterCommand.Execute(search));
            // The predicate accepts the detail only once it has finished initialising.
            var detail = await session.Step<ArticleDetailViewModel>(() => list.ArticleTemplates.OfType<ArticleWrapper>().First().ShowArticleDetailsCommand.Execute(null), screen => !screen.Initializing);
            return (list, detail);
        }

        [Fact]
        public async Task ArticleListIsSearchedAndFilteredToTheFavouriteMarkedInTheDetail()
        {
            using var session = await AppSession.LoggedIn();
            var (list, detail) = await OpenFirstArticle(session, "ml");
            // The search "ml" leaves exactly these two articles.
            Assert.Equal(new[] { "100001", "100002" }, Articles(list));
            // Money.Euro compares amount and currency together.
            Assert.Equal(Money.Euro(12.50m), list.ArticleTemplates.OfType<ArticleWrapper>().First().ValidGrossPrice);

            await session.Do(() => detail.FavoriteArticleClickCommand.Execute(null));
            Assert.True(detail.IsFavoriteArticle);
            // Single over the whole table: before the click there was no allocation, after it
            // exactly one.
            var favourite = Assert.Single(await session.Db().Table<ArticleUserAllocation>().ToListAsync());
            Assert.Equal(("100001", AppSession.Rep), (favourite.ArticleId, favourite.UserId));

            await session.Do(() => detail.GoBackCommand.Execute(null));
            await session.Do(() => list.FilterCommand.Execute(""));
            // With the search cleared, the favourites filter alone leaves the one marked article.
            await session.Do(() => list.ApplyFilter(new List<BaseFilter<ArticleTemplate>> { new FavouriteArticleFilter() }));
            Assert.Equal(new[] { "100001" }, Articles(list));
        }

        [Fact]
        public async Task ArticleDetailLeadsToItsNeighbourConditionsAndPurchaseHistory()
        {
            using var session = await AppSession.LoggedIn();
            var (_, detail) = await OpenFirstArticle(session, "ml");
            // The first article has a next one but no previous one.
            Assert.Equal(("Repair Shampoo 250 ml", 12.50m, false, true), (detail.Title, detail.ValidGrossPrice.Amount, detail.PreviousArticleExists, detail.NextArticleExists));

            var history = await session.Step<ArticleHistoryViewModel>(() => detail.OnArticleHistoryViewClickCommand.Execute(null));
            var line = Assert.Single(history.ShoppingCartItems);
            // One history line: customer, bill, quantity 6 and total 71.25.
            Assert.Equal(("0000100001", "90000001", 6d, 71.25m), (line.CustomerId, line.ShoppingCartItem.BillId, line.ShoppingCartItem.AmountFeeBased, line.ShoppingCartItem.TotalValue));
            await session.Do(() => history.GoBackCommand.Execute(null));

            // The conditions screen counts as ready once its products have loaded.
            var conditions = await session.Step<CustomerGroupConditionsViewModel>(() => detail.OnConditionsClickCommand.Execute(null), screen => !screen.ProductsLoading);
            Assert.Equal(("100101001", "Repair"), (conditions.SelectedProduct.Id, conditions.SelectedProduct.Title));
            await session.Do(() => conditions.GoBackCommand.Execute(null));

            // Going to the next article makes a new detail instance, so the predicate skips the
            // current one; with two search hits the second has a previous one but no next one.
            var next = await session.Step<ArticleDetailViewModel>(() => detail.OnShowNextArticleViewClickCommand.Execute(null), screen => screen != detail && !screen.Initializing);
            Assert.Equal(("Color Spülung 200 ml", true, false), (next.Title, next.PreviousArticleExists, next.NextArticleExists));
        }
    }
}

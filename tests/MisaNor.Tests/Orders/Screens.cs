using System;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using SQLite;
using Xunit;

namespace MisaNor.Tests.Orders
{
    /// <summary>
    /// What the order screens' views add to the session: they wait for the list a screen loads in
    /// the background (its loading flag), and the article detail page hooks its events on arrival.
    /// </summary>
    internal static class Screens
    {
        /// <summary>
        /// Does what a view does, then waits as a person waits for the screen on top to finish
        /// loading; returns that screen.
        /// </summary>
        public static async Task<T> Step<T>(this AppSession session, Action action) where T : class
        {
            await session.Do(action);
            await AppSession.Until(() => !(session.Shown is BaseNavigationViewModel screen) || !screen.IsLoading);
            await session.Settle();
            return Assert.IsType<T>(session.Shown);
        }

        public static async Task<T> OpenTile<T>(this AppSession session, string tile) where T : class
        {
            await session.Open(tile);
            return await session.Step<T>(() => { });
        }

        public static SQLiteAsyncConnection Db(this AppSession session) => session.Resolve<IDatabaseConnectionService>().MainConnection;

        /// <summary>
        /// ArticleDetailView.OnNavigatedTo: the page listens to the view model's init events.
        /// </summary>
        public static void WithArticleDetailView(this AppSession session)
        {
            session.Setup.NavigationService.AfterNavigate += (sender, args) =>
            {
                if (!(args.ViewModel is ArticleDetailViewModel detail)) return;
                detail.FireInitComplete += (s, e) => { };
                detail.FireInitializeFavoriteButton += (s, e) => { };
            };
        }
    }
}

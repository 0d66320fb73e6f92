#region

using System.Collections.Generic;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Wrapper.Articles;
using MvvmCross;

#endregion

namespace MisaNor.Core.Filter.ArticleManagement
{
    /// <summary>
    /// Klasse für Artikelfilter nach favorisierten Artikeln
    /// </summary>
    public class FavouriteArticleFilter : BaseFilter<ArticleTemplate>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name => "Favorisierte Artikel";

        /// <summary>
        /// Methode für die Filterung der Vorlagen
        /// </summary>
        /// <param name="list">die unsortierte Liste an Vorlagen</param>
        /// <returns>die gefilterte Liste an Vorlagen</returns>
        public override List<ArticleTemplate> Filter(List<ArticleTemplate> list)
        {
            var seperatedList = new List<ArticleTemplate>();
            // The favourites come from the current user at the moment of filtering, so the result
            // follows that user's list at each call.
            var articles = Mvx.IoCProvider.Resolve<Services.Users.IUserService>().CurrentUser.Articles;

            foreach (var article in list)
            {
                //überspringe header
                if (article.GetType() == typeof(ArticleHeader))
                {
                    // Headers are always kept, even when the favourites list is empty, so grouping
                    // rows stay visible.
                    seperatedList.Add(article);
                    continue;
                }
                
                // With no favourites, every non-header item is dropped and only headers remain.
                if (articles != null && articles.Count > 0)
                {
                    // Every non-header entry is assumed to be an ArticleWrapper; any other kind
                    // becomes null here.
                    var currentArticle = article as ArticleWrapper;
                    var index =
                        articles
                            .FindIndex(fa =>
                                fa.Id.Equals(currentArticle.BaseArticle.Id)); //suche Artikel-Index in Favoriten

                    // FindIndex returns -1 when no favourite has the same id, so only matched
                    // articles are added.
                    if (index >= 0)
                    {
                        seperatedList.Add(article);
                    }
                }
            }

            // The original order of the list is kept, including headers that end up with no
            // articles beneath them.
            return seperatedList;
        }
    }
}

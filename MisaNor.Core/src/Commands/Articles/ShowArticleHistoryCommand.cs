/*
 * Opens the article history view with an article ID and a customer ID set through chained calls;
 * the parameter given to Execute is ignored.
 */
using MisaNor.Core.ViewModels.Articles;
using Prinonor.Common.MvvmCross;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Articles
{
    public class ShowArticleHistoryCommand : ViewDispatchingCommand
    {
        public ShowArticleHistoryCommand WithArticleId(string articleId)
        {
            _config.ArticleId = articleId;
            return this;
        }

        public ShowArticleHistoryCommand WithCustomerId(string customerId)
        {
            _config.CustomerId = customerId;
            return this;
        }

        public override void Execute(object parameter) => ShowViewModel<ArticleHistoryViewModel>(_config);


        /// <summary>
        /// A single configuration object is filled in by the setters and passed on each Execute, so
        /// earlier values remain until they are overwritten.
        /// </summary>
        private readonly ArticleHistoryViewModel.Configuration _config = new ArticleHistoryViewModel.Configuration();
    }
}

/*
 * Opens the article detail view through a reusable command that is set up with chained calls.
 * Execute can hand a list of articles to the article service, can tell an order list template to
 * raise its own detail view, and then navigates with the string parameter as the article ID. A
 * customer ID is added only when one was set.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.Wrapper.Orders.Detail;
using Prinonor.Common.MvvmCross;
using MvvmCross;

namespace MisaNor.Core.Commands.Articles
{
	public class ShowArticleDetailViewCommand :
		ViewDispatchingCommand<string>
	{
		/// <summary>
		/// Each With... and RaiseShowDetail call stores its value and returns this, so setup can be
		/// chained before Execute; nothing is reset after Execute, so settings carry over to later
		/// executions.
		/// </summary>
		public ShowArticleDetailViewCommand WithAricleList(
			List<Article> articles)
		{
			_articles = articles;
			return this;
		}

		public ShowArticleDetailViewCommand RaiseShowDetail(
			OrderListTemplate template)
		{
			_raiseShowDetail = true;
			_template = template;
			return this;
		}

		/// <summary>
		/// A null customer leaves any earlier customer ID unchanged rather than clearing it.
		/// </summary>
		public ShowArticleDetailViewCommand WithCustomer(Customer customer)
		{
			if (customer != null)
				_customerId = customer.Id;
			return this;
		}

		public ShowArticleDetailViewCommand WithCustomerId(string id)
		{
			_customerId = id;
			return this;
		}

		public override void Execute(string parameter)
		{
            // The list is handed over only if the service resolves and the list has at least one
            // article; otherwise PendingArticles is left unchanged.
            if (Mvx.IoCProvider.TryResolve(out IArticleService articleService)
                && _articles != null
                && _articles.Any())
            {
                articleService.PendingArticles = _articles;
            }

            if (_raiseShowDetail && _template != null)
			    _template.RaiseShowDetailView();

            // A null or empty customer ID leads to the second branch, where the parameter has no
            // CustomerId.
            if (!string.IsNullOrEmpty(_customerId))
            {
                NavigateTo<ArticleDetailViewModel, ArticleDetailViewModel.Parameter>(new ArticleDetailViewModel.Parameter()
                {
                    Id = parameter,
					CustomerId = _customerId
                });
            }
            else
            {
                NavigateTo<ArticleDetailViewModel, ArticleDetailViewModel.Parameter>(new ArticleDetailViewModel.Parameter()
                {
                    Id = parameter,
                });
            }
        }


		private List<Article> _articles;
		private string _customerId;
		private bool _raiseShowDetail;
		private OrderListTemplate _template;
    }
}

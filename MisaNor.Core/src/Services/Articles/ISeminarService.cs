/*
 * Declares the seminar service. It finds seminars by material identifier or id, builds seminar
 * order list entries and loads seminar orders with an optional filter. It also creates, sends and
 * deletes the PDF documents that belong to a seminar order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.RestWrapper.Seminars;
using MisaNor.Core.Wrapper.Orders.Detail;

namespace MisaNor.Core.Services.Articles
{
    public interface ISeminarService
    {
        /// <summary>
        /// Settable list of seminars held on the service, typed like PendingArticles in the article
        /// service but with Seminar items.
        /// </summary>
        List<Seminar> PendingArticles { get; set; }
        Task<List<Seminar>> GetSeminarsByIdentifier(string materialIdentifier, User user = null, bool filterArticle = false);
        Task<Seminar> GetSeminarById(string id);
        Task<ObservableCollection<OrderSeminarListArticle>> GetOrderListTemplatesByShoppingCartSeminarItems(OrderSeminar order);
        Task<List<Seminar>> GetSingleConsultantUseArticlesForSeminar(string seminarId);
        Task<string> CreateSeminarPdf(OrderSeminar seminar);
        Task<string> CreateConsultantUsePdf(OrderSeminar seminar);
        /// <summary>
        /// func is an optional filter expression over OrderSeminar and defaults to null.
        /// </summary>
        Task<List<OrderSeminar>> GetAllOrderSeminars(Expression<Func<OrderSeminar, bool>> func = null);

        /// <summary>
        /// time defaults to default(DateTime), and customer and filterArticles are optional as
        /// well.
        /// </summary>
        Task<ObservableCollection<OrderSeminarListArticle>> GetSeminarOrderListTemplates(
            string materialIdentifier, DateTime time = default(DateTime), Customer customer = null, bool filterArticles = false);

        Task DeleteLocalPdf(OrderSeminar orderSeminar);

        /// <summary>
        /// Sends the seminar PDF built from the wrapper and order, and returns an OrderSeminar.
        /// </summary>
        Task<OrderSeminar> SendSeminarPdf(SeminarOrderWrapper seminar, OrderSeminar order);
    }
}

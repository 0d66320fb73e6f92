/*
 * Declares asynchronous lookups of the product tree, wrapped either for conditions or for
 * statistics. It also groups basket contents into order-list section headers.
 */
using MisaNor.Core.Models.Products;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Statistics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Products
{
    public interface IProductService
    {
        Task<ObservableCollection<ConditionWrapper<IProductTreeMember>>> GetProductWrappers(CancellationToken cancellationToken = default(CancellationToken));

        Task<ObservableCollection<StatisticWrapper<IProductTreeMember>>> GetProductWrappersForStatistics(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// T has no constraint, so a basket of any element type can be passed. The result holds the
        /// section headers for that basket.
        /// </summary>
        Task<List<OrderListSectionHeader>> GetProductSectionsByBasket<T>(IEnumerable<T> basket, CancellationToken cancellationToken = default(CancellationToken));
    }
}

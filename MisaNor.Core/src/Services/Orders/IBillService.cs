/*
 * Declares loading a customer's bills, bill templates and bill shopping-cart entries for an
 * article. Each call can optionally be scoped to a user and filtered by an onlyMyData flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Orders.Management;

namespace MisaNor.Core.Services.Orders
{
    public interface IBillService
    {
        /// <summary>
        /// orderByDate defaults to true, and bills come back as a List while templates and cart
        /// entries come back as ObservableCollection.
        /// </summary>
        Task<List<Bill>> GetAllBills(Customer customer, User user = null, bool onlyMyData = false, bool orderByDate = true);

        Task<ObservableCollection<BillTemplate>> GetAllBillTemplates(Customer customer, User user = null,
            bool onlyMyData = false);

        Task<ObservableCollection<BillShoppingCartEntry>> GetAllBillShoppingCartItems(string articleId,
            string customerId, User user = null, bool onlyMyData = false);
    }
}

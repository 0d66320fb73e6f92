using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.CustomerConditions;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using Xunit;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Tests.Customers
{
    /// <summary>
    /// The steps the customer screens share: the customer overview, a customer's detail page.
    /// </summary>
    internal static class CustomerSteps
    {
        public const string Haarmonie = "0000100001";
        public const string Schnittpunkt = "0000100002";

        /// <summary>
        /// A logged-in, synchronised session whose screens get what their views give them when
        /// navigated to: the update view listens to its view model's end of loading, which the
        /// view model raises without a null check.
        /// </summary>
        public static async Task<AppSession> LoggedIn()
        {
            var session = await AppSession.LoggedIn();
            session.Setup.NavigationService.AfterNavigate += (sender, args) =>
            {
                if (args.ViewModel is UpdateCustomerViewModel update) update.FireViewReactionAfterInit += (s, e) => { };
            };
            return session;
        }

        public static SQLiteAsyncConnection Db(this AppSession session) =>
            session.Resolve<IDatabaseConnectionService>().MainConnection;

        /// <summary>
        /// The Kundenübersicht tile, then a click on the customer's row.
        /// </summary>
        public static async Task<CustomerDetailViewModel> OpenCustomer(this AppSession session, string id)
        {
            var overview = Assert.IsType<CustomerManagementViewModel>(await session.Open("Kundenübersicht"));
            var row = overview.Customers.Single(wrapper => wrapper.Customer.Id == id);
            await session.Do(() => overview.OnCustomerDetailViewClickCommand.Execute(row));
            return await session.Screen<CustomerDetailViewModel>(detail => detail.MainCustomer != null && !detail.Initializing);
        }

        /// <summary>
        /// A selection on a conditions screen reloads the discounts on a task of its own; this
        /// waits until that reload has ended, as a person waits for the loading ring.
        /// </summary>
        public static async Task Reloaded(this AppSession session, BaseConditionsViewModel screen, Action select)
        {
            var reloaded = new TaskCompletionSource();
            PropertyChangedEventHandler ended = (sender, args) =>
            {
                if (args.PropertyName == nameof(screen.ConditionsLoading) && !screen.ConditionsLoading) reloaded.TrySetResult();
            };
            screen.PropertyChanged += ended;
            await session.Do(select);
            await reloaded.Task.WaitAsync(TimeSpan.FromSeconds(60));
            screen.PropertyChanged -= ended;
            await session.Settle();
        }
    }
}

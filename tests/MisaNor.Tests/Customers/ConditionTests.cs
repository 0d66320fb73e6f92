/*
 * Drives the customer-condition screens in an AppSession logged in through CustomerSteps, checking
 * both what the view models show and what the local database holds. Tests cover the group
 * conditions with their type switch and search, and a customer discount added, edited and then
 * deleted before and after synchronisation. Further tests cover the effective condition for a
 * chosen date, including a slow load that must not overwrite a later date's result, and a
 * downloaded condition page where later records of an article replace earlier ones. HeldLoad is a
 * DispatchProxy put in front of the condition service to delay one discount load, and
 * OpenConditions is the shared way to a customer's conditions screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.RestWrapper.CustomerConditions;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.ViewModels.CustomerConditions;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Tests.Session;
using Newtonsoft.Json;
using Xunit;

namespace MisaNor.Tests.Customers
{
    /// <summary>
    /// Jobs 15 and 16: customer-group and customer conditions, effective conditions.
    /// </summary>
    [Collection("Host")]
    public class ConditionTests
    {
        [Fact]
        public async Task GroupConditionsShowTheGroupsDiscountsAndAreSearched()
        {
            using var session = await CustomerSteps.LoggedIn();
            var screen = Assert.IsType<CustomerGroupConditionsViewModel>(await session.Open("Kundenkonditionen"));
            // The screen fills asynchronously, so the wait requires both IsLoading to be false and
            // PercentalDiscounts to be set before any list is read.
            await AppSession.Until(() => !screen.IsLoading && screen.PercentalDiscounts != null);
            // The seeded data holds exactly one customer group, so Assert.Single fails as soon as
            // another one appears.
            var friseur = Assert.Single(screen.CustomerGroups);
            Assert.Equal("Friseur", friseur.Title);

            // Reloaded wraps the click, so the assertions below see the lists reloaded for the
            // chosen group, with each discount labelled by customer and product.
            await session.Reloaded(screen, () => screen.CustomerItemClicked(friseur));
            var discount = screen.PercentalDiscounts.Single(d => d.BreadCrump == "Salon Haarmonie Inh. Anja Berg > Pflege");
            // On the group screen a customer's discount is shown read-only, with IsEditable false,
            // while its value and type are kept.
            Assert.Equal(("5", "Barrabatt", false), (discount.SingleValue, discount.Type, discount.IsEditable));
            // Net-price discounts are held in their own list, here one of 8.5 for another customer
            // of the same group.
            Assert.Contains(screen.NetPriceDiscounts, d => d.BreadCrump == "Coiffeur Alpenglanz Inh. Max Huber > Color Spülung 200 ml" && d.SingleValue == "8.5");
            // Switching to net prices only hides the percentage list; the filter assertions below
            // still read PercentalDiscounts.
            await session.Do(() => screen.ChangeConditionCommand.Execute("nettopreis"));
            Assert.False(screen.ShowPercentalDiscounts);

            // A term that matches no breadcrumb empties the list, and a part of the customer's
            // name brings back the discount found before.
            await session.Do(() => screen.FilterCommand.Execute("Schnittpunkt"));
            Assert.Empty(screen.PercentalDiscounts);
            await session.Do(() => screen.FilterCommand.Execute("Haarmonie"));
            Assert.Contains(discount, screen.PercentalDiscounts);
        }

        [Fact]
        public async Task CustomerDiscountIsAddedChangedAndDeletedForTheNextSynchronisation()
        {
            using var session = await CustomerSteps.LoggedIn();
            var screen = await OpenConditions(session);
            // Product 90 has no discount yet, and PercentalDiscountAddable is awaited rather than
            // asserted because it becomes true only once the product click has finished loading.
            var schulung = screen.Products.Single(p => p.Id == "90");
            await session.Reloaded(screen, () => screen.ProductItemClicked(schulung));
            await AppSession.Until(() => screen.PercentalDiscountAddable);

            // the add dialog: a new discount of 3 % from today on
            var added = new DiscountWrapper(new PercentalDiscount
            {
                IndividualsId = CustomerSteps.Haarmonie,
                IndividualsKind = CustomerTreeMemberKind.Customer,
                ProductLocatorValue = "90",
                ValidFrom = DateTime.Now.Date,
                ValidUntil = DateTime.MaxValue.Date,
                SyncStatus = SynchronizationStatus.Inserted
            }) { IsEditable = true, SingleValue = "3" };
            // The tiers are refreshed after SingleValue is set, here and for the edit below, so
            // the stored tier carries the value that was typed.
            added.UpdateTiers();
            await session.Do(() => screen.ShowWarningAndUpdateDiscount(added));
            var shown = Assert.Single(screen.PercentalDiscounts);
            // The added discount appears as the single row, and its breadcrumb joins the customer
            // and the product name.
            Assert.Equal(("Salon Haarmonie Inh. Anja Berg > Schulung", "3"), (shown.BreadCrump, shown.SingleValue));

            // the edit dialog on the row: 4 %
            shown.SingleValue = "4";
            shown.UpdateTiers();
            // Updating a row that was never synchronised keeps its status Inserted. Its condition
            // number is V11 followed by seven digits.
            await session.Do(() => screen.AddOrUpdateDiscount(shown));
            var db = session.Db();
            var stored = await db.Table<PercentalDiscount>().Where(d => d.ProductLocatorValue == "90").FirstAsync();
            Assert.Matches("^V11[0-9]{7}$", stored.ConditionNumber);
            Assert.Equal(SynchronizationStatus.Inserted, stored.SyncStatus);
            // Tiers refer to their discount through ConditionNumber, not through a row id, and the
            // edited value 4 arrives as 4m.
            var tier = await db.Table<PercentalDiscountTier>().Where(t => t.DiscountId == stored.ConditionNumber).FirstAsync();
            Assert.Equal(4m, tier.Discount);

            // "Löschen" on it before any synchronisation: it goes with its tiers
            await session.Do(() => screen.WarnAndDeleteDiscount(Assert.Single(screen.PercentalDiscounts)));
            // PopupCreator.Last is the confirmation that was just opened, and calling its yes
            // delegate stands in for pressing the button.
            await session.Do(() => session.Setup.PopupCreator.Last.YesButtonDelegate());
            // A discount the server has never seen is removed outright together with its tiers, so
            // both counts drop to zero.
            Assert.Equal(0, await db.Table<PercentalDiscount>().Where(d => d.ProductLocatorValue == "90").CountAsync());
            Assert.Equal(0, await db.Table<PercentalDiscountTier>().Where(t => t.DiscountId == stored.ConditionNumber).CountAsync());
            Assert.Empty(screen.PercentalDiscounts);

            // "Löschen" on the synchronised 5 % of Pflege
            var pflege = screen.Products.Single(p => p.Id == "1001");
            await session.Reloaded(screen, () => screen.ProductItemClicked(pflege));
            var synced = Assert.Single(screen.PercentalDiscounts);
            // A synchronised discount is not removed; after confirmation it is flagged Deleted
            // with DeleteAfterOk so that the deletion goes out at the next synchronisation, and it
            // still leaves the screen.
            await session.Do(() => screen.WarnAndDeleteDiscount(synced));
            var confirm = session.Setup.PopupCreator.Last;
            Assert.Equal("Ja, Rabatt löschen", confirm.YesButtonText);
            await session.Do(() => confirm.YesButtonDelegate());
            var deleted = await db.Table<PercentalDiscount>().Where(d => d.ProductLocatorValue == "1001").FirstAsync();
            Assert.Equal((SynchronizationStatus.DeleteAfterOk, true), (deleted.SyncStatus, deleted.Deleted));
            Assert.Empty(screen.PercentalDiscounts);
        }

        [Fact]
        public async Task EffectiveConditionIsTheOneValidOnTheChosenDate()
        {
            using var session = await CustomerSteps.LoggedIn();
            var screen = await OpenConditions(session);
            var pflege = screen.Products.Single(p => p.Id == "1001");
            await session.Reloaded(screen, () => screen.ProductItemClicked(pflege));
            // The proxy both implements the interface and is a HeldLoad, which the cast through
            // object reaches. It forwards to the real service and is registered as the singleton
            // before the command, so the effective-conditions screen resolves the proxy.
            var service = DispatchProxy.Create<ICustomerConditionService, HeldLoad>();
            var held = (HeldLoad)(object)service;
            held.Service = session.Resolve<ICustomerConditionService>();
            session.Setup.IoCProvider.RegisterSingleton(service);
            await session.Do(() => screen.OnEffectiveConditionsViewClickCommand.Execute(null));

            var effective = await session.Screen<EffectiveConditionsViewModel>(vm => !vm.IsLoading);
            Assert.Equal("Salon Haarmonie Inh. Anja Berg > Pflege", effective.SubTitle);
            Assert.True(effective.ShowEffectiveDiscount);
            // On the current date the only discount has a single tier of 5.
            Assert.Equal(5m, Assert.Single(effective.EffectiveDiscount.Tiers).ParsedValue);

            // the discount runs until the end of 2027
            await session.Do(() => effective.SelectedDate = new DateTime(2028, 1, 3));
            // A date after the discount's end leaves no effective discount to show.
            Assert.False(effective.ShowEffectiveDiscount);

            // today picked and left again while today's discounts are still loading, that load
            // the slower one: the shown discounts stay those of 2028
            held.Hold = () => AppSession.Until(() => !effective.IsLoading);
            await session.Do(async () =>
            {
                effective.SelectedDate = DateTime.Now.Date;
                // Hold turns null when the held load begins, so the second date is picked only
                // while today's load is pending.
                await AppSession.Until(() => held.Hold == null);
                effective.SelectedDate = new DateTime(2028, 1, 3);
            });
            // The load for today finishes late but must not replace the result for the date picked
            // last.
            Assert.False(effective.ShowEffectiveDiscount);
        }

        [Fact]
        public async Task ALaterRecordOfAPriceInTheSameDownloadedPageReplacesTheEarlierOne()
        {
            using var session = await CustomerSteps.LoggedIn();
            var db = session.Db();

            // One page: the price of 100001 changed, then deleted; the price of 100002 changed twice.
            var page = JsonConvert.DeserializeObject<CustomerConditionListRestWrapper>("{\"customer_conditions\": [" +
                string.Join(",", GrossPrice("100001", "13.00", ""), GrossPrice("100001", "13.00", "X"),
                    GrossPrice("100002", "10.50", ""), GrossPrice("100002", "11.00", "")) + "]}");
            // Migrate writes the page into the local database through the synchronisation service
            // and returns true on success.
            Assert.True(await page.Migrate(db, session.Resolve<ISynchronizationService>()));

            var prices = await db.Table<GrossPriceDuration>().ToListAsync();
            // The delete-flagged record that follows the change of 100001 removes that price
            // entirely.
            Assert.DoesNotContain(prices, price => price.BaseArticleId == "100001");
            // Of the two changes to 100002 only the later one, 11.00, remains, as a single row.
            Assert.Equal(11.00m, Assert.Single(prices, price => price.BaseArticleId == "100002").AmountValue);
        }

        /// <summary>
        /// Builds one record as JSON with the article, amount and delete flag inserted. All records
        /// share the condition number and the validity, so only their order tells them apart.
        /// </summary>
        private static string GrossPrice(string article, string amount, string deleteFlag) =>
            "{\"IDOC\":{\"E1KOMG\":{\"KSCHL\":\"PR00\",\"KOTABNR\":\"904\",\"MATNR\":\"" + article + "\",\"E1KONH\":{\"KNUMH\":\"0000700001\"," +
            "\"DATAB\":\"2026-01-01\",\"DATBI\":\"9999-12-31\",\"E1KONP\":{\"KBETR\":\"" + amount + "\",\"KONWA\":\"EUR\",\"LOEVM_KO\":\"" + deleteFlag + "\"}}}}}";

        /// <summary>
        /// The condition service with its next discount load held until Hold's wait is over, as a
        /// slow load is.
        /// </summary>
        public class HeldLoad : DispatchProxy
        {
            /// <summary>
            /// The real condition service, to which every call is forwarded.
            /// </summary>
            public ICustomerConditionService Service;
            /// <summary>
            /// When set, the wait that is put before the next discount load.
            /// </summary>
            public Func<Task> Hold;

            /// <summary>
            /// Every interface call arrives here. Only GetDiscountWrappers is delayed, and only
            /// while Hold is set; all other calls go straight to Service.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                var hold = method.Name == nameof(ICustomerConditionService.GetDiscountWrappers) ? Hold : null;
                if (hold == null) return method.Invoke(Service, args);
                // Hold is cleared before the wait starts, so a further load during the wait runs
                // at once, and the test can see that the held load has begun.
                Hold = null;
                return Held(hold, method, args);
            }

            /// <summary>
            /// The proxy returns this task in place of the service's own, so the result type must
            /// match GetDiscountWrappers and the cast fits no other method.
            /// </summary>
            private async Task<List<DiscountWrapper>> Held(Func<Task> hold, MethodInfo method, object[] args)
            {
                await hold();
                return await (Task<List<DiscountWrapper>>)method.Invoke(Service, args);
            }
        }

        /// <summary>
        /// The customer overview's "Kundenkonditionen" on Salon Haarmonie, then the Haarpflege
        /// section opened.
        /// </summary>
        private static async Task<CustomerConditionsViewModel> OpenConditions(AppSession session)
        {
            var overview = Assert.IsType<CustomerManagementViewModel>(await session.Open("Kundenübersicht"));
            var row = overview.Customers.Single(wrapper => wrapper.Customer.Id == CustomerSteps.Haarmonie);
            await session.Do(() => overview.OnCustomerConditionsViewClickCommand.Execute(row.Customer));
            var screen = await session.Screen<CustomerConditionsViewModel>(vm => !vm.IsLoading && vm.PercentalDiscounts != null);
            // The subtitle combines the customer number and the customer name.
            Assert.Equal("0000100001: Salon Haarmonie Inh. Anja Berg", screen.SubTitle);
            // Section 10 is opened so that its products, 90 and 1001 among them, can be picked
            // from Products.
            await session.Do(() => screen.ToggleOpenCloseProduct((ConditionHeader<IProductTreeMember>)screen.Products.Single(p => p.Id == "10")));
            return screen;
        }
    }
}

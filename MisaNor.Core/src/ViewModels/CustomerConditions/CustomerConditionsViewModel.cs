/*
 * Shows and edits the conditions of one customer on top of the shared conditions base class. Init
 * rejects a missing customer id, then loads customers and selects the one whose id matches, and
 * after that reloads the conditions. ReloadConditions recomputes PercentalDiscountAddable from the
 * user's write permission and the service. Saving and deleting a discount both go through the
 * service and then reload. PercentalDiscountAddable is reset to false at the start of each load
 * and reload, so it stays false until it is worked out again.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Conditions;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.CustomerConditions
{
    public class CustomerConditionsViewModel : BaseConditionsViewModel
    {
        #region Properties

        private bool _percentalDiscountAddable;
        public bool PercentalDiscountAddable
        {
            get => _percentalDiscountAddable;
            set { _percentalDiscountAddable = value; RaisePropertyChanged(() => PercentalDiscountAddable); }
        }

        #endregion

        #region Constructor

        public CustomerConditionsViewModel(
            IPopupCreator popupCreator,
            IUserService userService,
            ICustomerConditionService customerConditionService,
            ICustomerService customerService,
            ISynchronizationService synchronizationService,
            IProductService productService,
            IMvxNavigationService navigationService)
            : base(popupCreator, userService, customerConditionService, customerService, synchronizationService, productService, navigationService)
        {
            // The screen starts in the loading state and with adding a discount disabled.
            IsLoading = true;
            PercentalDiscountAddable = false;
        }

        #endregion

        #region Method

        public override async Task Init(Configuration config)
        {
            base.Init(config);

            // A missing or whitespace customer id is logged. A popup whose callback closes this
            // view is shown, and nothing is loaded.
            if (string.IsNullOrWhiteSpace(config.CustomerId))
            {
                Logger.Log("config.CustomerId == null");
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Kundenkonditionen konnten nicht geladen werden.", "OK", null, () => Close(this)));
                return;
            }

            // Passes includeCustomers true and filterVisibility false. Customers must be loaded
            // before the conditions, because ReloadConditions uses SelectedCustomer.
            await LoadCustomers(true, false);
            await ReloadConditions();
        }

        protected override async Task LoadCustomers(bool includeCustomers = false, bool filterVisibility = true)
        {
            // Keeps adding a discount disabled while customers reload.
            PercentalDiscountAddable = false;

            await base.LoadCustomers(includeCustomers, filterVisibility);

            // Matches by exact id against Config.CustomerId; no match leaves SelectedCustomer
            // null.
            SelectedCustomer = CustomerGroups.FirstOrDefault(item => item.Id == Config.CustomerId);

            if (SelectedCustomer == null)
            {
                // Logs the id it looked for and how many groups were loaded, then shows a popup
                // that closes the view.
                Logger.Log(string.Format("SelectedCustomer == null: CustomerId={0}; CustomerGroupCount={1}", Config.CustomerId, CustomerGroups.Count));
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Kundenkonditionen konnten nicht geladen werden.", "OK", null, () => Close(this)));
                return;
            }

            // For example, Id "1001" and Title "Muster" give the subtitle "1001: Muster".
            SubTitle = SelectedCustomer.Id + ": " + SelectedCustomer.Title;
        }

        /// <summary>
        /// IsSaving is set first. If no customer or product is selected, an error popup is shown, a
        /// warning is logged and IsSaving is cleared here. Otherwise AddOrUpdateDiscount clears it.
        /// </summary>
        public async void ShowWarningAndUpdateDiscount(DiscountWrapper discount)
        {
            IsSaving = true;

            ICustomerTreeMember customer = SelectedCustomer?.Item;
            IProductTreeMember product = SelectedProduct?.Item;

            if (customer == null || product == null)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Fehler",
                    "Der Rabatt konnte nicht gespeichert werden. Bitte versuchen Sie es später erneut."));
                Logger.Log(
                    string.Format(
                        "customer={0}, product={1}",
                        customer,
                        product),
                    Severity.Warning);
                IsSaving = false;
                return;
            }

            await AddOrUpdateDiscount(discount);
        }
        public async Task AddOrUpdateDiscount(DiscountWrapper discount)
        {
            // A null wrapper is logged, reported and ends the saving state without calling the
            // service.
            if (discount == null)
            {
                Logger.Log("discount == null");
                ShowErrorMessage("Fehler", "Rabatt konnte nicht angelegt werden.");
                IsSaving = false;
                return;
            }

            await CustomerConditionService.UpdatePercentalDiscount(discount.Discount as PercentalDiscount);

            // The saving state ends before the reload, so the reload runs after saving is
            // finished.
            IsSaving = false;
            await ReloadConditions();
        }

        protected override async Task ReloadConditions()
        {
            PercentalDiscountAddable = false;
            await base.ReloadConditions();
            // The service is asked only when the user can write data. A user without write
            // permission gets false without any service call.
            var percentalDiscountAddable = UserService.UserCanWriteData();
            if (percentalDiscountAddable)
                percentalDiscountAddable = await CustomerConditionService.IsPercentalDiscountAddable(SelectedCustomer, SelectedProduct);

            PercentalDiscountAddable = percentalDiscountAddable;
        }

        public void WarnAndDeleteDiscount(DiscountWrapper ctx)
        {
            // The default message names the discount's own period.
            var message = "Der Rabatt \"" + ctx.BreadCrump + "\" vom " + ctx.DiscountFrom.ToString("dd.MM.yyyy") + " bis zum " +
                ctx.DiscountUntil.ToString("dd.MM.yyyy") + " wird unwiderruflich gelöscht. Fortfahren?";

            // Zeitraum ausgedehnt
            if (ctx.DiscountFrom.CompareTo(ctx.From) != 0 || ctx.DiscountUntil.CompareTo(ctx.Until) != 0)
            {
                var tmp = string.Empty;
                if (ctx.SegmentedParts != null && ctx.SegmentedParts.Any())
                {
                    var parts = ctx.SegmentedParts.OrderBy(item => item.From);
                    tmp = "\nDas betrifft die folgenden Zeiträume:\n";
                    foreach (var part in parts) tmp += part.From.ToString("dd.MM.yyyy") + " - " + part.Until.ToString("dd.MM.yyyy") + "\n";
                }

                message = "Der Rabatt \"" + ctx.BreadCrump + "\" vom " + ctx.DiscountFrom.ToString("dd.MM.yyyy") + " bis zum " +
                    ctx.DiscountUntil.ToString("dd.MM.yyyy") + " wird unwiderruflich gelöscht." + tmp + "\nFortfahren?";
            }

            // Prompt warning
            PopupCreator.ShowSimplePopup(new PopupOptions(
                "Achtung",
                message,
                "Ja, Rabatt löschen",
                "Nein, Rabatt nicht löschen",
                () => DeleteDiscount(ctx)));
        }
        public async void DeleteDiscount(DiscountWrapper ctx)
        {
            // Logs the deletion at Info level, deletes through the service, then reloads so the
            // list and the addable flag reflect the change.
            Logger.Log("Discount \"" + ctx.BreadCrump + "\" wird gelöscht.", Severity.Info);
            await CustomerConditionService.DeleteDiscount(ctx.Discount);
            await ReloadConditions();
        }

        #endregion
    }
}

/*
 * Wraps one shopping-cart item as a bindable order-list row and derives its net price, percentage
 * discount and line total from three sources: the item's fixed net price, manual entries, and the
 * first applicable discount in its Discounts list. The NetPrice and PercentalDiscount getters have
 * side effects. Each writes a derived value back onto the cart item and into the calculated fields
 * that the other getter reads. ActiveDiscount clears those fields whenever the chosen discount
 * changes. Quantity and manual-discount setters call RecalcTotal, whose Total setter passes the
 * old/new difference to the section summary and asks the view model to recalculate discounts.
 * RecalcDiscounts stores the total used to look up percentage tiers.
 */
using MisaNor.Core.Commands.Articles;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross;
using MvvmCross;
using MvvmCross.Commands;
using NodaMoney;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public class OrderListArticle : OrderListTemplate, IVisibility
    {
        public string ProductLocatorValue
        {
            get => ShoppingCartItem?.Article?.ProductId;
        }

        public bool IsEditable { get; set; }

        public string MaterialSection { get; set; }

        public string ProductSectionId
        {
            get
            {
                // Empty when the item has no article product id; otherwise the section part parsed
                // by ProductLocator.
                return string.IsNullOrWhiteSpace(ProductLocatorValue) ? string.Empty : new ProductLocator(ProductLocatorValue).Section;
            }
        }

        /// <summary>
        /// The cart item this entry is bound to.
        /// </summary>
        public ShoppingCartItem ShoppingCartItem { get; set; }

        /// <summary>
        /// Percentage derived from a net price, either manual or from a net-price discount. It is
        /// shown while the percentage field is in the Calculated state and is reset to 0 when the
        /// active discount changes.
        /// </summary>
        private decimal _calculatedPercentalDiscount;

        /// <summary>
        /// Net price derived from a percentage. NetPrice uses it when no positive net price comes
        /// from the item, a manual entry or a discount.
        /// </summary>
        private Money _calculatedNetPrice = Money.Euro(0);

        /// <summary>
        /// Total last passed to RecalcDiscounts; percentage discounts are evaluated against it.
        /// Until RecalcDiscounts is called it keeps its default value.
        /// </summary>
        private Money _tmpTotal;

        /// <summary>
        /// Discount found on the previous ActiveDiscount read. A different result on the next read
        /// triggers the reset of the derived values.
        /// </summary>
        private IDiscount _prevDiscount;


        public DiscountTextBoxState PercentalState
        {
            get
            {
                // Checks run in priority order. A calculated percentage within 0..100 shows as
                // Calculated even when entry is disabled. Otherwise a disabled field is Locked, a
                // positive manual percentage is Manually, and anything else is Enabled.
                if (IsPercentalCalculated && ShoppingCartItem != null && _calculatedPercentalDiscount >= 0 && _calculatedPercentalDiscount <= 100)
                    return DiscountTextBoxState.Calculated;
                else
                if (!PercentalDiscountEnabled)
                    return DiscountTextBoxState.Locked;
                else
                if (ShoppingCartItem != null && ShoppingCartItem.ManualPercentalDiscount > 0)
                    return DiscountTextBoxState.Manually;
                else
                    return DiscountTextBoxState.Enabled;
            }
        }

        public IDiscount ActiveDiscount
        {
            get
            {
                if (ShoppingCartItem == null || ShoppingCartItem.Discounts == null)
                    return null;

                IDiscount activeDiscount = null;

                // Takes the first discount in list order that applies. A net-price discount
                // applies when it has a price for the current fee-based amount, and a percentage
                // discount when it yields a value for _tmpTotal. Other discount types are skipped.
                for (var i = 0; activeDiscount == null && i < ShoppingCartItem.Discounts.Count; i++)
                {
                    if (ShoppingCartItem.Discounts[i] is NetPriceDiscount nd)
                    {
                        if (nd.GetPrice(AmountFeeBased) != null)
                            activeDiscount = nd;
                    }
                    else if (ShoppingCartItem.Discounts[i] is PercentalDiscount pd)
                    {
                        if (pd.GetDiscount(_tmpTotal, default) != null)
                            activeDiscount = pd;
                    }
                }

                // Reading this property has a side effect. When the chosen discount differs by
                // reference from the last read, the derived net price and percentage are cleared
                // so values computed under the old discount are not shown. The early null return
                // above leaves _prevDiscount unchanged.
                if (_prevDiscount != activeDiscount)
                {
                    _calculatedNetPrice = 0;
                    _calculatedPercentalDiscount = 0;
                    IsNetDiscountCalculated = false;
                    IsPercentalCalculated = false;
                }

                _prevDiscount = activeDiscount;

                return activeDiscount;
            }
        }

        public DiscountTextBoxState NetPriceState
        {
            get
            {
                // Calculated requires a derived net price above zero and not above the gross
                // price. Otherwise the same Locked, Manually, Enabled order as PercentalState
                // applies, keyed on the manual net price.
                if (IsNetDiscountCalculated && ShoppingCartItem != null && _calculatedNetPrice > 0 && _calculatedNetPrice <= ShoppingCartItem.GrossPrice)
                    return DiscountTextBoxState.Calculated;
                else
                if (!NetDiscountEnabled)
                    return DiscountTextBoxState.Locked;
                else
                if (ShoppingCartItem != null && ShoppingCartItem.ManualNetPriceValue > 0)
                    return DiscountTextBoxState.Manually;
                else
                    return DiscountTextBoxState.Enabled;
            }
        }

        public bool NetDiscountEnabled
        {
            // Entry is allowed only when the item has no fixed net price (NetPriceValue <= 0) and
            // the active discount is absent, has no kind, or is for a Customer.
            get { return ShoppingCartItem != null && ShoppingCartItem.NetPriceValue <= 0 && (CustomerKind == null || CustomerKind == CustomerTreeMemberKind.Customer); }
        }

        public bool PercentalDiscountEnabled
        {
            // Same rule as NetDiscountEnabled.
            get { return ShoppingCartItem != null && ShoppingCartItem.NetPriceValue <= 0 && (CustomerKind == null || CustomerKind == CustomerTreeMemberKind.Customer); }
        }

        public CustomerTreeMemberKind? CustomerKind
        {
            get
            {
                // Each read goes through ActiveDiscount twice, so it also runs that getter's reset
                // check.
                return ActiveDiscount == null ?
                (CustomerTreeMemberKind?)null :
                ActiveDiscount.IndividualsKind;
            }
        }

        public string Group
        {
            get
            {
                if (ShoppingCartItem == null || ShoppingCartItem.Article == null || string.IsNullOrWhiteSpace(ShoppingCartItem.Article.MaterialGroupId))
                    return string.Empty;

                // Removes every occurrence of the material section set in the constructor, e.g.
                // section "AB" and group id "AB12" give "12".
                return ShoppingCartItem.Article.MaterialGroupId.Replace(MaterialSection, "");
            }
        }

        /// <summary>
        /// Shows an icon if article is special reduced.
        /// </summary>
        public bool ShowDiscountIcon
        {
            get
            {
                return ShoppingCartItem != null && ShoppingCartItem.Article != null && ShoppingCartItem.Article.SalesStateId == "SV";
            }
        }

        public bool IsNetDiscountCalculated { get; private set; }

        public bool IsPercentalCalculated { get; private set; }

        /// <summary>
        /// The material section/position number.
        /// </summary>
        public int MaterialPositionNumber
        {
            get
            {
                // Returns -1 when the item, its article or the position number is missing.
                return ShoppingCartItem == null || ShoppingCartItem.Article == null || !ShoppingCartItem.Article.MaterialPositionNumber.HasValue ? -1 : ShoppingCartItem.Article.MaterialPositionNumber.Value;
            }
        }

        /// <summary>
        /// ShoppingCartItem.ArticleId
        /// </summary>
        public string ArticleId
        {
            get
            {
                if (ShoppingCartItem == null)
                    return string.Empty;

                // Falls back to AlternativeArticleId when the item has no article; this id is what
                // the details command opens.
                return ShoppingCartItem.Article != null ?
                    ShoppingCartItem.Article.Id :
                    ShoppingCartItem.AlternativeArticleId;
            }
        }

        /// <summary>
        /// Binds the article to its header/footer.
        /// </summary>
        public OrderListSectionSummary SectionSummary
        {
            get
            {
                return _sectionSummary;
            }
            set
            {
                _sectionSummary = value;
                RaisePropertyChanged(() => SectionSummary);
            }
        }

        private OrderListSectionSummary _sectionSummary;

        public bool ButtonsVisible
        {
            get
            {
                // The stored flag is shown only while the row is editable.
                return IsEditable && _buttonsVisible;
            }
            set
            {
                _buttonsVisible = value;

                RaisePropertyChanged(() => ButtonsVisible);
                // PercentalButtonsVisible is built on this value, so its change is raised as well.
                RaisePropertyChanged(() => PercentalButtonsVisible);
            }
        }

        private bool _buttonsVisible = false;

        public bool PercentalButtonsVisible
        {
            get
            {
                return ButtonsVisible && PercentalDiscountEnabled;
            }
        }

        public Money GrossPrice
        {
            get
            {
                // Requires ShoppingCartItem to be set; unlike most getters here there is no null
                // check.
                return ShoppingCartItem.GrossPrice;
            }
        }

        public int AmountFeeBased
        {
            get
            {
                return (int)ShoppingCartItem.AmountFeeBased;
            }
            set
            {
                // The summary is updated before the item is overwritten, because
                // RecalcAmountFeeBased applies the old and new amounts as a difference.
                SectionSummary?.RecalcAmountFeeBased((int)ShoppingCartItem.AmountFeeBased, value);

                ShoppingCartItem.AmountFeeBased = value;

                // RecalcTotal reads the new amount, so it has to run after the item is updated.
                RecalcTotal();

                RaisePropertyChanged(() => AmountFeeBased);
                // Net-price discounts are looked up by fee-based amount, so discounts are
                // recalculated after every quantity change.
                ViewModel?.RecalcDiscounts(this);
            }
        }

        public int AmountFree
        {
            get
            {
                return ShoppingCartItem.AmountFree;
            }
            set
            {
                // Free units are not part of RecalcTotal, so only the summary's free count is
                // adjusted here.
                SectionSummary?.RecalcAmountFree(ShoppingCartItem.AmountFree, value);

                ShoppingCartItem.AmountFree = value;
                RaisePropertyChanged(() => AmountFree);
            }
        }

        public string MaxValue
        {
            get
            {
                // Upper bound as a string: the item's gross price value, or int.MaxValue when no
                // item is bound.
                return ShoppingCartItem == null ? int.MaxValue.ToString() : ShoppingCartItem.GrossPriceValue.ToString();
            }
        }

        public bool CalculatePercentalDiscount
        {
            get
            {
                // The percentage is derived rather than entered when no positive manual percentage
                // exists and a net price drives the item. That net price is a positive manual net
                // price, an active net-price discount, or a fixed item net price.
                return ShoppingCartItem != null && (ShoppingCartItem.ManualPercentalDiscount == null || ShoppingCartItem.ManualPercentalDiscount <= 0) &&
                    ((ShoppingCartItem.ManualNetPriceValue > 0 || ActiveDiscount is NetPriceDiscount) || ShoppingCartItem.NetPriceValue > 0);
            }
        }

        public bool CalculateNetPriceDiscount
        {
            get
            {
                return ActiveDiscount is PercentalDiscount _;
            }
        }

        public decimal PercentalDiscount
        {
            get
            {
                if (ShoppingCartItem == null)
                {
                    Logger.Log("OrderListArticle has no ShoppingCartItem", Prinonor.Common.Debugging.Severity.Warning);
                    return 0;
                }

                var pd = ActiveDiscount as PercentalDiscount;
                var disc = pd?.GetDiscount(_tmpTotal, default);
                // A manual percentage takes precedence over the active discount's value for
                // _tmpTotal. Math.Abs drops the sign, so a stored -10 reads as 10.
                var value = ShoppingCartItem.ManualPercentalDiscount ?? disc ?? 0;
                var percental = Math.Abs(value);

                // When a net price drives the item, the shown value is the percentage derived by
                // NetPrice or SetNetPriceManually, rounded to two places.
                if (CalculatePercentalDiscount)
                {
                    IsPercentalCalculated = true;

                    RaisePropertyChanged(() => PercentalState);

                    return Math.Round(_calculatedPercentalDiscount, 2);
                }
                else
                {
                    // A zero percentage also falls back to the derived value. A positive one
                    // derives the net price from it and stores only the percentage on the item,
                    // clearing the net value.
                    IsPercentalCalculated = percental <= 0;

                    if (!IsPercentalCalculated)
                    {
                        // For example, gross 200 and 15 percent give 200 - 200 × 0.15 = 170.
                        _calculatedNetPrice = CalculateNetPrice(percental);
                        RaisePropertyChanged(() => NetPrice);

                        ShoppingCartItem.NetDiscountValue = null;
                        ShoppingCartItem.PercentalDiscountValue = Math.Round(percental, 2);
                    }

                    RaisePropertyChanged(() => PercentalState);
                    return IsPercentalCalculated ? Math.Round(_calculatedPercentalDiscount, 2) : Math.Round(percental, 2);
                }
            }
        }

        public Money NetPrice
        {
            get
            {
                if (ShoppingCartItem == null)
                {
                    Logger.Log("OrderListArticle has no ShoppingCartItem", Prinonor.Common.Debugging.Severity.Warning);
                    return Money.Euro(0);
                }

                var nd = ActiveDiscount as NetPriceDiscount;
                Money? discount = nd != null ? nd.GetPrice(AmountFeeBased) : Money.Euro(0);
                // Precedence from lowest to highest: the net-price discount for the current
                // amount, then a manual net price of zero or more, then a fixed item net price
                // above zero. A missing value becomes 0 EUR.
                Money? tmp = ShoppingCartItem.ManualNetPrice >= 0 ? ShoppingCartItem.ManualNetPrice : discount;
                Money? ni = ShoppingCartItem.NetPriceValue > 0 ? ShoppingCartItem.NetPrice : tmp;
                Money calculated = ni ?? Money.Euro(0);

                // A positive net price yields the derived percentage, e.g. gross 200 and net 150
                // give 100 - 100/(200/150) = 25.
                if (calculated.Amount > 0)
                {
                    _calculatedPercentalDiscount = CalcualtePercentalDiscount(calculated);
                    RaisePropertyChanged(() => PercentalDiscount);
                }

                // A non-positive result means the net price comes from the percentage. In that
                // case the value from CalculateNetPrice is used and the item keeps its percentage
                // value.
                IsNetDiscountCalculated = calculated.Amount <= 0;

                Money np = IsNetDiscountCalculated ? _calculatedNetPrice : calculated;
                if (!IsNetDiscountCalculated)
                {
                    // Only one of the two discount values is kept on the item: here the net value
                    // replaces the percentage.
                    ShoppingCartItem.PercentalDiscountValue = null;
                    ShoppingCartItem.NetDiscountValue = calculated.Amount;
                }

                RaisePropertyChanged(() => NetPriceState);

                // A zero or negative net price is replaced by the gross price.
                return np.Amount > 0 ? np : ShoppingCartItem.GrossPrice;
            }
        }

        public Money Total
        {
            get
            {
                return _total;
            }
            set
            {
                // The summary receives the difference between old and new total, so the section
                // sum stays consistent only if row totals change through this setter.
                if (SectionSummary != null)
                {
                    SectionSummary.RecalcTotal(_total, value);
                }

                _total = value;
                RaisePropertyChanged(() => Total);

                if (ViewModel != null)
                    ViewModel.RecalcDiscounts(this);
            }
        }

        private Money _total;


        public OrderListTemplate Header { get; set; }

        public bool ContingentVisible
        {
            get
            {
                return _contingentVisible;
            }
            set
            {
                _contingentVisible = value;
                RaisePropertyChanged(() => ContingentVisible);
            }
        }

        private bool _contingentVisible = false;

        public bool IsVisible
        {
            get
            {
                // Visible when there is no header, or when the header is both visible and open.
                // The header has to implement IVisibility and ICloseable or these casts throw.
                return Header == null || (((IVisibility)Header).IsVisible && ((ICloseable)Header).IsOpen);
            }
            // Assignments are ignored; visibility is always derived from the header.
            set
            {
            }
        }

        public bool InShoppingCart
        {
            get
            {
                // A row counts as in the cart only when its header is an OrderListSectionHeader.
                return Header is OrderListSectionHeader;
            }
        }

        public OrderListArticle(ShoppingCartItem cartItem)
        {
            ShoppingCartItem = cartItem;

            // cartItem is dereferenced here, so it must not be null. MaterialSection is captured
            // so that Group can strip it from the group id.
            if (ShoppingCartItem.Article != null)
            {
                MaterialSection = ShoppingCartItem.Article.MaterialGroupId != null ?
                    new MaterialLocator(ShoppingCartItem.Article.MaterialGroupId).Section :
                    null;
            }

            ButtonsVisible = false;

            IsEditable = true;

            // Computes the initial total; SectionSummary is not yet assigned here, so no summary
            // difference is applied.
            RecalcTotal();
        }

        public void FreeTypeChanged()
        {
            // Raises a change for the whole item so bindings on its nested values re-read them.
            RaisePropertyChanged(() => ShoppingCartItem);
        }

        public void SetAmountFeeBasedManually(int newValue)
        {
            // Typed amounts are rounded to the nearest delivery-unit multiple, e.g. unit 6 and
            // input 9 give 1.5 units, rounded to 2, so 12.
            int roundedValue = GetRoundedDeliveryUnitAmount(newValue);

            // Amounts above GlobalConstants.MaxAmount are rejected with a popup and the current
            // amount stays unchanged.
            if (roundedValue <= GlobalConstants.MaxAmount)
            {
                if (ViewModel != null)
                    ViewModel.DataHasChanged = true;

                AmountFeeBased = roundedValue;
            }
            else
            {
                ShowAmountWarning();
            }
        }

        public void SetAmountFreeManually(int newValue)
        {
            int roundedValue = GetRoundedDeliveryUnitAmount(newValue);

            if (roundedValue <= GlobalConstants.MaxAmount)
            {
                if (ViewModel != null)
                    ViewModel.DataHasChanged = true;

                AmountFree = roundedValue;
            }
            else
            {
                ShowAmountWarning();
            }
        }

        public void SetAmountFeeBasedByButton(int value)
        {
            // Button steps round up to the next unit multiple when increasing and down when
            // decreasing; see GetDeliveryUnitAmount.
            int v = GetDeliveryUnitAmount((int)ShoppingCartItem.AmountFeeBased, value);
            if (v <= GlobalConstants.MaxAmount)
            {
                if (ViewModel != null)
                    ViewModel.DataHasChanged = true;

                AmountFeeBased = v;
            }
            else
            {
                ShowAmountWarning();
            }
        }

        public void SetAmountFreeByButton(int value)
        {
            int v = GetDeliveryUnitAmount(ShoppingCartItem.AmountFree, value);
            if (v <= GlobalConstants.MaxAmount)
            {
                if (ViewModel != null)
                    ViewModel.DataHasChanged = true;

                AmountFree = v;
            }
            else
            {
                ShowAmountWarning();
            }
        }

        /// <summary>
        /// Will set NetPrice manually if NetDiscountEnabled.
        /// </summary>
        public void SetNetPriceManually(Money newValue, bool informSummary = true)
        {
            if (!IsEditable)
            {
                Logger.Log("Nicht editierbar", Prinonor.Common.Debugging.Severity.Information);
                return;
            }

            if (ShoppingCartItem == null)
            {
                Logger.Log("ShoppingCartItem == null", Prinonor.Common.Debugging.Severity.Warning);
                return;
            }

            if (!NetDiscountEnabled)
            {
                Logger.Log("Cannot set NetPrice. NetPrice is not enabled!", Prinonor.Common.Debugging.Severity.Warning);
                return;
            }

            // Entering a net price clears both stored discount values and zeroes the manual
            // percentage, so the manual net price becomes the only source and the percentage is
            // derived from it.
            ShoppingCartItem.PercentalDiscountValue = null;
            ShoppingCartItem.NetDiscountValue = null;
            IsNetDiscountCalculated = false;

            ShoppingCartItem.ManualNetPrice = newValue;
            ShoppingCartItem.ManualPercentalDiscount = 0M;

            _calculatedPercentalDiscount = CalcualtePercentalDiscount(newValue);
            // Cleared because the net price is now entered, not derived from a percentage.
            _calculatedNetPrice = Money.Euro(0);

            RecalcTotal();

            RaisePropertyChanged(() => NetPrice);
            RaisePropertyChanged(() => PercentalDiscount);

            if (ViewModel != null)
                ViewModel.DataHasChanged = true;

            RaisePropertyChanged(() => PercentalDiscountEnabled);
            RaisePropertyChanged(() => PercentalButtonsVisible);

            // informSummary is false when the summary itself sets the value, as in
            // ChangeAllPercentalDiscounts.
            if (SectionSummary != null && informSummary)
                SectionSummary.PercentalDiscountManuallyChanged();
        }

        public void SetPercentalDiscountManually(decimal newValue, bool informSummary = true)
        {
            if (!IsEditable)
            {
                Logger.Log("Nicht editierbar", Prinonor.Common.Debugging.Severity.Information);
                return;
            }

            if (ShoppingCartItem == null)
            {
                Logger.Log("ShoppingCartItem == null", Prinonor.Common.Debugging.Severity.Warning);
                return;
            }

            if (!PercentalDiscountEnabled)
            {
                Logger.Log("Cannot set PercentalDiscount. PercentalDiscount is not enabled!", Prinonor.Common.Debugging.Severity.Warning);
                return;
            }

            ShoppingCartItem.PercentalDiscountValue = null;
            ShoppingCartItem.NetDiscountValue = null;
            IsPercentalCalculated = false;

            // Clamped to 0..100, e.g. 120 becomes 100 and -5 becomes 0.
            newValue = newValue > 100 ? 100 : newValue;
            newValue = newValue < 0 ? 0 : newValue;

            ShoppingCartItem.ManualPercentalDiscount = newValue;
            // Set to 0 EUR rather than cleared. NetPrice's manual branch accepts values of zero or
            // more, so it yields 0 and falls through to the percentage-derived price.
            ShoppingCartItem.ManualNetPrice = Money.Euro(0);
            _calculatedNetPrice = CalculateNetPrice(newValue);
            _calculatedPercentalDiscount = 0M;

            RecalcTotal();

            RaisePropertyChanged(() => NetPrice);
            RaisePropertyChanged(() => PercentalDiscount);

            if (ViewModel != null)
                ViewModel.DataHasChanged = true;

            if (SectionSummary != null && informSummary)
                SectionSummary.PercentalDiscountManuallyChanged();
        }

        public void RecalcTotal()
        {
            // NetPrice is evaluated first and updates IsNetDiscountCalculated before the flag is
            // tested. Only a positive net price that is not percentage-derived is multiplied
            // directly. Otherwise gross times amount is reduced by the percentage, e.g. 4 × 50 EUR
            // at 10 gives 200 - 20 = 180.
            if (NetPrice.Amount > 0 && !IsNetDiscountCalculated)
            {
                Total = AmountFeeBased * NetPrice;
            }
            else
            {
                Total = AmountFeeBased * GrossPrice;
                if (PercentalDiscount > 0)
                {
                    Total = Total - (Total * PercentalDiscount / 100);
                }
            }
        }

        ICommand _showArticleDetailsCommand;
        public ICommand ShowArticleDetailsCommand
        {
            get
            {
                _showArticleDetailsCommand = _showArticleDetailsCommand ?? new MvxCommand(DoShowArticleDetailsCommand);
                return _showArticleDetailsCommand;
            }
        }

        public bool SetAmountManually { get; set; }

        private int GetDeliveryUnitAmount(int oldvalue, int value)
        {
            // Negative values become 0 and a missing or non-positive delivery unit counts as 1.
            // The value rounds up to the next multiple when it is not below the old value,
            // otherwise it truncates down. With unit 6 and old 12, new 13 gives 18 and new 11
            // gives 6.
            value = value >= 0 ? value : 0;
            var delUnit = ShoppingCartItem.Article?.DeliveryUnit > 0 ? ShoppingCartItem.Article.DeliveryUnit : 1;
            var tmp = value % delUnit > 0 && value >= oldvalue ? value / delUnit + 1 : value / delUnit;
            return tmp * delUnit;
        }

        void ShowAmountWarning()
        {
            try
            {
                // If the popup cannot be resolved or shown, the exception is logged and not
                // rethrown.
                Mvx.IoCProvider.Resolve<Prinonor.MvvmCross.Plugins.Popup.IPopupCreator>().ShowSimplePopup(
                    new Prinonor.MvvmCross.Plugins.Popup.PopupOptions(
                        "Achtung",
                        $"Die maximale Bestellmenge beträgt {GlobalConstants.MaxAmount}."
                    )
                );
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, Prinonor.Common.Debugging.Severity.Warning);
                Logger.Log(ex.StackTrace, Prinonor.Common.Debugging.Severity.Warning);
            }
        }

        private int GetRoundedDeliveryUnitAmount(int value)
        {
            value = value >= 0 ? value : 0;
            int delUnit = ShoppingCartItem.Article?.DeliveryUnit > 0 ? ShoppingCartItem.Article.DeliveryUnit : 1;
            decimal calcVal = value / (decimal)delUnit;
            // Midpoints round away from zero, so 2.5 units becomes 3, not 2.
            int roundedVal = (int)Math.Round(calcVal, MidpointRounding.AwayFromZero);
            return roundedVal * delUnit;
        }

        private decimal CalcualtePercentalDiscount(Money value)
        {
            // A zero gross or zero net price returns 0, which also avoids dividing by zero.
            if (GrossPrice.Amount == 0M || value.Amount == 0M)
                return 0;

            // Computes 100 - 100 × net / gross, e.g. gross 80 and net 60 give 25.
            return 100 - 100 / (GrossPrice.Amount / value);
        }

        private Money CalculateNetPrice(decimal value)
        {
            // Zero percent returns 0 EUR, which NetPrice treats as no net price and replaces with
            // the gross price.
            return value == 0 ? Money.Euro(0) : GrossPrice - (GrossPrice * (value * 0.01M));
        }

        /// <summary>
        /// Keeps the given total, because that total selects a percentage discount's tier.
        /// </summary>
        public void RecalcDiscounts(Money total)
        {
            _tmpTotal = total;

            // Raising both changes makes bindings re-read the getters, which is where the discount
            // is re-evaluated against the stored total.
            RaisePropertyChanged(() => PercentalDiscount);
            RaisePropertyChanged(() => NetPrice);
        }

        private void DoShowArticleDetailsCommand()
        {
            // The built command has to be a Command<string> for this cast. It receives ArticleId,
            // which may be the alternative id, together with the current customer.
            var customer = Mvx.IoCProvider.Resolve<ICustomerService>().CurrentCustomer;
            ((Command<string>)Mvx.IoCProvider.IoCConstruct<ShowArticleDetailViewCommand>()
                .RaiseShowDetail(this)
                .WithCustomer(customer))
                .Execute(ArticleId);
        }
    }
}

/*
 * Represents one seminar booking row in the order list by wrapping a BaseShoppingCartItemSeminar
 * and keeping its Total in step with the participant count, a manual net price and a manual
 * percentage discount. Every change runs RecalcTotal. Its Total setter passes the old and new
 * values to the attached OrderListSectionSummary, so section totals move by the difference. A
 * manual net price and a manual percentage are mutually exclusive on the cart item, because
 * setting one zeroes the other.
 */
using MisaNor.Core.Commands.Articles;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Debugging;
using MvvmCross;
using NodaMoney;
using System.Windows.Input;

namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public class OrderSeminarListArticle : OrderListTemplate, IVisibility
    {
        /// <summary>
        /// Holds the percentage implied by the last manual net price and is cleared to 0 when a
        /// manual percentage is entered instead, mirroring _calculatedNetPrice.
        /// </summary>
        private decimal _calculatedPercentalDiscount;
        private OrderListSectionSummary _sectionSummary;
        private bool _buttonsVisible;
        private Money _total;
        private MvvmCross.Commands.MvxCommand _showArticleDetailsCommand;

        public bool IsEditable { get; set; }
        public string MaterialSection { get; set; }
        public BaseShoppingCartItemSeminar ShoppingCartItem { get; set; }
        public int AmountParticipants
        {
            get => ShoppingCartItem.Amount;
            set
            {
                // The summary gets the old and new counts before the cart item is overwritten, so
                // it can adjust by the difference.
                SectionSummary?.RecalcAmountFeeBased(ShoppingCartItem.Amount, value);
                ShoppingCartItem.Amount = value;
                RecalcTotal();
                RaisePropertyChanged(() => AmountParticipants);
            }
        }
        public int MaterialPositionNumber
        {
            get
            {
                return (ShoppingCartItem == null ||
                    ShoppingCartItem.Seminar == null ||
                    !ShoppingCartItem.Seminar.MaterialPositionNumber.HasValue) ? -1 :
                    ShoppingCartItem.Seminar.MaterialPositionNumber.Value;
            }
        }
        public bool NetDiscountEnabled
        {
            get
            {
                // A net price may be entered when the item has no discount or only a percentage
                // discount.
                return ShoppingCartItem != null &&
                    (ShoppingCartItem.Discount == null ||
                    ShoppingCartItem.Discount is MisaNor.Core.Models.CustomerConditions.PercentalDiscount);

            }
        }
        public bool PercentalDiscountEnabled
        {
            get
            {
                // A percentage may be entered only when no discount exists and no manual net price
                // is set; a nonzero ManualNetPrice locks it.
                return ShoppingCartItem != null &&
                    ShoppingCartItem.Discount == null &&
                    ShoppingCartItem.ManualNetPrice.Amount == decimal.Zero;
            }
        }
        public string ArticleId
        {
            get
            {
                return ShoppingCartItem != null && ShoppingCartItem.Seminar != null ?
                    ShoppingCartItem.Seminar.Id :
                    (string)null;
            }
        }
        public OrderListSectionSummary SectionSummary
        {
            get => _sectionSummary;
            set
            {
                _sectionSummary = value;
                RaisePropertyChanged(() => SectionSummary);
            }
        }
        public bool ButtonsVisible
        {
            get
            {
                return _buttonsVisible;
            }
            set
            {
                _buttonsVisible = value;
                RaisePropertyChanged(() => ButtonsVisible);
                RaisePropertyChanged(() => PercentalButtonsVisible);
            }
        }
        public bool PercentalButtonsVisible
        {
            get
            {
                return ButtonsVisible && PercentalDiscountEnabled;
            }
        }
        public Money GrossPrice
        {
            get => ShoppingCartItem.GrossPrice;
        }
        public decimal PercentalDiscount
        {
            get
            {
                if (ShoppingCartItem == null)
                {
                    Logger.Log("OrderListArticle has no ShoppingCartItem");
                    return decimal.Zero;
                }

                return ShoppingCartItem.PercentalDiscount;
            }
        }
        public Money NetPrice
        {
            get
            {
                return ShoppingCartItem == null ? Money.Euro(0) : ShoppingCartItem.NetPrice;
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
                // The summary receives the previous and new totals before _total changes. With no
                // summary attached, as during construction, only the field is updated.
                SectionSummary?.RecalcTotal(_total, value);
                _total = value;
                RaisePropertyChanged(() => Total);
            }
        }
        public OrderListTemplate Header { get; set; }
        public bool IsVisible
        {
            get
            {
                // The header must implement both IVisibility and ICloseable or the casts throw;
                // the row shows only while its header is both visible and open.
                return Header == null || ((IVisibility)Header).IsVisible && ((ICloseable)Header).IsOpen;
            }
            set
            {

            }
        }
        public bool InShoppingCart
        {
            get
            {
                return Header is OrderListSectionHeader;
            }
        }
        public ICommand ShowArticleDetailsCommand
        {
            get
            {
                _showArticleDetailsCommand = _showArticleDetailsCommand ?? new MvvmCross.Commands.MvxCommand(DoShowArticleDetailsCommand);
                return _showArticleDetailsCommand;
            }
        }

        private void DoShowArticleDetailsCommand()
        {
            // Resolves the command through the IoC container, registers this row as the detail
            // source and runs it with ArticleId, which is null when no seminar is attached.
            Mvx.IoCProvider.IoCConstruct<ShowArticleDetailViewCommand>().RaiseShowDetail(this).Execute(ArticleId);
        }

        private Money _calculatedNetPrice = Money.Euro(0);

        public OrderSeminarListArticle()
        {

        }

        public OrderSeminarListArticle(BaseShoppingCartItemSeminar scts)
        {
            ShoppingCartItem = scts;

            MaterialSection = ShoppingCartItem.Seminar.MaterialGroupId != null
                ? new MaterialLocator(ShoppingCartItem.Seminar.MaterialGroupId).Section : "FBE";

            ButtonsVisible = false;
            IsEditable = true;

            // Computes the initial Total; SectionSummary is not set yet, so the summary is not
            // updated here.
            RecalcTotal();
        }

        public void SetNetPriceManually(Money newValue)
        {
            if (ShoppingCartItem is null)
            {
                Logger.Log("ShoppingCartItem == null");
                return;
            }

            if (!NetDiscountEnabled)
            {
                Logger.Log("Cannot set NetPrice. NetPrice is not enabled!");
                return;
            }

            // Entering a net price clears any manual percentage so that only one manual value
            // drives the price.
            ShoppingCartItem.ManualNetPrice = newValue;
            ShoppingCartItem.ManualPercentalDiscount = 0M;

            _calculatedPercentalDiscount = CalcualtePercentalDiscount(newValue);
            _calculatedNetPrice = Money.Euro(0);

            RecalcTotal();

            RaisePropertyChanged(() => NetPrice);
            RaisePropertyChanged(() => PercentalDiscount);
            // PercentalDiscountEnabled depends on ManualNetPrice, so the percentage controls are
            // renotified after it changes.
            RaisePropertyChanged(() => PercentalDiscountEnabled);
            RaisePropertyChanged(() => PercentalButtonsVisible);
        }

        public void SetPercentalDiscountManually(decimal newValue)
        {
            if (ShoppingCartItem is null)
            {
                Logger.Log("ShoppingCartItem == null");
                return;
            }

            if (!PercentalDiscountEnabled)
            {
                Logger.Log("Cannot set PercentalDiscount. PercentalDiscount is not enabled!");
                return;
            }

            // Clamps the input to the range 0 to 100, so 150 becomes 100 and -5 becomes 0.
            newValue = newValue > 100 ? 100 : newValue;
            newValue = newValue < 0 ? 0 : newValue;

            ShoppingCartItem.ManualPercentalDiscount = newValue;
            ShoppingCartItem.ManualNetPrice = Money.Euro(0);
            _calculatedNetPrice = CalculateNetPrice(newValue);
            _calculatedPercentalDiscount = 0;

            RecalcTotal();

            RaisePropertyChanged(() => NetPrice);
            RaisePropertyChanged(() => PercentalDiscount);
        }

        private void RecalcTotal()
        {
            // The branch order gives a positive net price priority over the percentage discount,
            // and both over plain gross pricing. Example: a net price of 80 with 3 participants
            // gives 240.
            if (NetPrice.Amount > decimal.Zero)
            {
                Total = ShoppingCartItem.Amount > 0 ? NetPrice * AmountParticipants : new Money(0);
            }
            else if (PercentalDiscount > decimal.Zero)
            {

                // Unbooked items count as zero here. Booked ones take gross minus the percentage,
                // so gross 100 at 20 percent gives 100 - 20 = 80.
                var grossPrice = ShoppingCartItem.Booked ? GrossPrice : new Money(0);

                Total = grossPrice - grossPrice * PercentalDiscount / 100;
            }
            else
            {
                // With no discount, a participant count of zero or less gives a zero total;
                // otherwise the total is gross times participants, so 50 × 4 = 200.
                if (ShoppingCartItem.Amount > 0)
                {
                    Total = GrossPrice * AmountParticipants;
                }
                else
                {
                    Total = new Money(0);
                }
            }
        }

        private decimal CalcualtePercentalDiscount(Money value)
        {
            // Converts a net price to a percentage: gross 100 and net 80 give 100 / 80 = 1.25,
            // then 100 / 1.25 = 80, then 100 - 80 = 20. A zero net price returns 0.
            return value.Amount == 0M ? value.Amount : 100M - 100M / (GrossPrice.Amount / value);
        }

        private Money CalculateNetPrice(decimal value)
        {
            // Converts a percentage back to a net price: gross 100 at 20 percent gives 100 / 20 =
            // 5, then 100 / 5 = 20, then 100 - 20 = 80. A value of 0 returns a zero euro amount.
            return value == 0 ? Money.Euro(0) : GrossPrice - GrossPrice / (100M / value);
        }


    }
}

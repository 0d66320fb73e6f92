using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Wrapper.Orders.Detail;
using NodaMoney;
using System;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    /// <summary>
    /// The wrapper to handle <see cref="BillHistoryShoppingCartItem"/>s
    /// at the bill management.
    /// </summary>
    public class BillShoppingCartEntry : BillShoppingCartTemplate
    {
        // the shopping cart item
        private BillHistoryShoppingCartItem _shoppingCartItem;

        // the backing-field if the customer value is already defined or not
        private bool _customerChoosen;

        // the net total state
        private DiscountTextBoxState _netTotalState;

        /// <summary>
        /// Gets or sets the shopping cart item.
        /// </summary>
        public BillHistoryShoppingCartItem ShoppingCartItem
        {
            get => _shoppingCartItem;
            set
            {
                _shoppingCartItem = value;
                RaisePropertyChanged(() => ShoppingCartItem);
            }
        }


        /// <summary>
        /// Gets the amount with the free type.
        /// </summary>
        public string AmountFreeWithType
        {
            get
            {
                var freeValue = "n.a.";
                // Each free type adds a fixed suffix to the amount, for example a free amount of 3
                // with a Sample type reads "3 - MU". An unknown type throws instead of falling
                // back.
                switch (ShoppingCartItem.FreeType)
                {
                    case FreeType.None:
                        freeValue = string.Empty;
                        break;
                    case FreeType.FreeGood:
                        freeValue = " - NR";
                        break;
                    case FreeType.Sample:
                        freeValue = " - MU";
                        break;
                    case FreeType.SampleIntern:
                        freeValue = " - MI";
                        break;
                    case FreeType.Contingent:
                        freeValue = " - KO";
                        break;
                    case FreeType.Replacement:
                        freeValue = " - ER";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("FreeTypeToStringConverter::Convert::Unkown Type-" + ShoppingCartItem.FreeType);
                }

                return (ShoppingCartItem.AmountFree + freeValue);
            }
        }

        /// <summary>
        /// Gets or sets if the customer is chosen or is still undefined.
        /// </summary>
        public bool CustomerChoosen
        {
            get => _customerChoosen;
            set
            {
                _customerChoosen = value;
                RaisePropertyChanged(() => CustomerChoosen);
            }
        }

        /// <summary>
        /// Gets or sets the customer id.
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the customer name.
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Gets or sets the header to decide the visibility.
        /// </summary>
        public BillShoppingCartHeader Header { get; set; }

        /// <summary>
        /// Initializes the new instance of the <see cref="BillShoppingCartEntry"/>-class.
        /// </summary>
        /// <param name="date">The bill history creation date.</param>
        /// <param name="shoppingCartItem">The item value.</param>
        /// <param name="header">The header to decide the visibility.</param>
        public BillShoppingCartEntry(
            DateTime date,
            BillHistoryShoppingCartItem shoppingCartItem,
            BillShoppingCartHeader header = null) : base(date)
        {
            // The item is assigned to the field directly, so no change event is raised while the
            // object is built.
            _shoppingCartItem = shoppingCartItem;
            Header = header;
        }

        /// <summary>
        /// Gets or sets the net total state.
        /// </summary>
        public DiscountTextBoxState NetTotalState
        {
            get => _netTotalState;
            set
            {
                _netTotalState = value;
                RaisePropertyChanged(() => NetTotalState);
            }
        }

        /// <summary>
        /// Gets the net total value.
        /// </summary>
        public Money NetTotal
        {
            get
            {
                if (ShoppingCartItem == null)
                    return Money.Euro(0);

                // The unit price is the total divided by the fee-based amount. A total of 30 € for
                // 3 units gives 10 €. An amount of zero gives 0 instead of dividing by zero.
                var standardValue = Math.Abs(ShoppingCartItem.AmountFeeBased) > double.Epsilon
                    ? ShoppingCartItem.Total / (decimal)ShoppingCartItem.AmountFeeBased
                    : (Money)0;

                // Reading NetTotal also updates NetTotalState and raises its change event, so the
                // state is only current after this getter has run.
                NetTotalState =
                    ShoppingCartItem.NetTotal.Amount > decimal.Zero
                        ? DiscountTextBoxState.Calculated
                        : DiscountTextBoxState.Enabled;

                return NetTotalState == DiscountTextBoxState.Calculated
                    ? ShoppingCartItem.NetTotal
                    : standardValue;
            }
        }

        /// <summary>
        /// Gets if the net price <see cref="NetTotal"/> should
        /// displayed or not.
        /// </summary>
        public bool ShowNetPrice
        {
            get
            {
                if (ShoppingCartItem == null)
                    return false;

                // The net price is shown when either discount is present or the item's net total
                // is above zero.
                return !(string.IsNullOrWhiteSpace(PercentalDiscount)
                       && string.IsNullOrWhiteSpace(PercentalDiscountAbsolute)) ||
                       ShoppingCartItem.NetTotal > 0;
            }
        }

        /// <summary>
        /// Gets the manual percental discount to display.
        /// </summary>
        public string PercentalDiscount
        {
            get
            {
                // A missing or zero discount shows as empty text. Other values show without sign,
                // so -5 shows as "5".
                return ShoppingCartItem == null ||
                       !ShoppingCartItem.ManualPercentalDiscount.HasValue ||
                       ShoppingCartItem.ManualPercentalDiscount.Value == decimal.Zero
                    ? string.Empty
                    : Math.Abs(ShoppingCartItem.ManualPercentalDiscount.Value).ToString();
            }
        }

        /// <summary>
        /// Gets the absolute percental discount to display.
        /// </summary>
        public string PercentalDiscountAbsolute
        {
            get
            {
                return ShoppingCartItem == null ||
                       !ShoppingCartItem.PercentalDiscountAbsolute.HasValue ||
                       ShoppingCartItem.PercentalDiscountAbsolute.Value == decimal.Zero
                    ? string.Empty
                    : Math.Abs(ShoppingCartItem.PercentalDiscountAbsolute.Value).ToString();
            }
        }

        /// <inheritdoc />
        public override bool IsVisible
        {
            // An entry without a header is always visible; one with a header is shown only while
            // that header is visible and open. Writes are ignored.
            get => Header == null || Header.IsVisible && Header.IsOpen;
            set
            {
            }
        }
    }
}

/*
 * Aggregates the order-list rows of one section for its summary line. Fee-based amount, free
 * amount and total are running sums adjusted by the old/new differences each row reports, not
 * recomputed from the children. Rows added with AddChild feed the averaged percentage discount and
 * can all be set at once through ChangeAllPercentalDiscounts, which tells the rows not to report
 * back. Visibility follows the section header's visible and open flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaMoney;

namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public partial class OrderListSectionSummary : OrderListTemplate,
        ICloseable, IVisibility
    {
        private Money _grossPrice;
        private int _amountFeeBased;
        private int _amountFree;
        private Money _total;
        private DiscountTextBoxState _percentalState;
        private bool _showChangePercentalDiscount;
        /// <summary>
        /// Rows of this section; used for the discount average and bulk changes, not for the
        /// totals.
        /// </summary>
        private List<OrderListArticle> _children;

        public string Section { get; set; }
        public string Name { get; set; }
        public Money GrossPrice
        {
            get
            {
                return _grossPrice;
            }

            set
            {
                _grossPrice = value;
                RaisePropertyChanged(() => GrossPrice);
            }
        }
        public int AmountFeeBased
        {
            get
            {
                return _amountFeeBased;
            }

            set
            {
                _amountFeeBased = value;
                RaisePropertyChanged(() => AmountFeeBased);
            }
        }
        public int AmountFree
        {
            get
            {
                return _amountFree;
            }

            set
            {
                _amountFree = value;
                RaisePropertyChanged(() => AmountFree);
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
                _total = value;
                RaisePropertyChanged(() => Total);
            }
        }
        public decimal PercentalDiscount
        {
            get
            {
                // Without children, or without any row allowing percentage entry, the getter locks
                // the summary field as a side effect and returns 0.
                if (_children == null)
                {
                    PercentalState = DiscountTextBoxState.Locked;
                    return decimal.Zero;
                }

                var sum = decimal.Zero;
                // Plain average over rows that allow percentage entry, not weighted by amount:
                // rows at 10 and 20 give 15. Each row's PercentalDiscount getter runs here with
                // its side effects.
                var list = _children.Where(item => item.PercentalDiscountEnabled).ToList();
                var count = list.Count;
                if (count == 0)
                {
                    PercentalState = DiscountTextBoxState.Locked;
                    return decimal.Zero;
                }

                foreach (var item in list)
                {
                    sum += item.PercentalDiscount;
                }

                var result = sum / count;

                return result;
            }
        }
        public DiscountTextBoxState PercentalState
        {
            get
            {
                return _percentalState;
            }
            set
            {
                _percentalState = value;
                RaisePropertyChanged(() => PercentalState);
            }
        }
        public bool PercentalChangeable
        {
            get
            {
                return _children != null && _children.Any(i => i.PercentalDiscountEnabled);
            }
        }
        public bool ShowChangePercentalDiscount
        {
            get
            {
                // The stored flag shows only while at least one row allows percentage entry.
                return _showChangePercentalDiscount && PercentalChangeable;
            }
            set
            {
                _showChangePercentalDiscount = value;
                RaisePropertyChanged(() => ShowChangePercentalDiscount);
            }
        }
        public OrderListSectionHeader SectionHeader { get; set; }

        public bool IsVisible
        {
            get
            {
                // Needs a header that is both visible and open; assignments to IsVisible are
                // ignored.
                return SectionHeader != null && SectionHeader.IsVisible &&
                    SectionHeader.IsOpen;
            }
            set
            {

            }
        }
        public bool IsOpen { get; set; }
        public bool ShowPrineroRed { get; set; }

        public OrderListSectionSummary(string section, string name, Money total, OrderListSectionHeader sectionHeader = null)
        {
            Section = section;
            Name = name;
            Total = total;
            SectionHeader = sectionHeader;
            ShowPrineroRed = false;
            _children = new List<OrderListArticle>();
            PercentalState = DiscountTextBoxState.Calculated;
        }

        public OrderListSectionSummary()
        {
            Total = Money.Euro(0);
            ShowPrineroRed = false;
            IsOpen = false;
            _children = new List<OrderListArticle>();
            PercentalState = DiscountTextBoxState.Calculated;
        }

        public void AddChild(OrderListArticle article)
        {
            if (_children == null) _children = new List<OrderListArticle>();

            _children.Add(article);
        }

        public void RemoveChild(OrderListArticle article)
        {
            if (_children == null) return;

            // Only removes the row from the list; the total and amounts are left unchanged.
            _children.Remove(article);
        }

        /// <summary>
        /// Updates the total by subtracting the value of <paramref name="oldValue"/> and add the value of <paramref name="newValue"/>
        /// </summary>
        /// <param name="oldValue">The <see cref="Money"/> which is going to be removed</param>
        /// <param name="newValue">The <see cref="Money"/> which is going to be added</param>
        public void RecalcTotal(Money oldValue, Money newValue)
        {
            // e.g. total 100 with a row going from 30 to 45 gives 115.
            Total = Total - oldValue + newValue;
        }

        public void AddToTotal(Money value)
        {
            Total += value;
        }

        public void RecalcAmountFeeBased(int oldValue, int newValue)
        {
            AmountFeeBased = AmountFeeBased - oldValue + newValue;
        }

        public void RecalcAmountFree(int oldValue, int newValue)
        {
            AmountFree = AmountFree - oldValue + newValue;
        }

        public void PercentalDiscountManuallyChanged()
        {
            // A change in a single row makes the summary show the average again.
            PercentalState = DiscountTextBoxState.Calculated;
            RaisePropertyChanged(() => PercentalDiscount);
        }

        public void ChangeAllPercentalDiscounts(decimal value)
        {
            if (!PercentalChangeable || _children == null) return;

            var list = _children.Where(item => item.PercentalDiscountEnabled).ToList();
            // Rounded to two places once so every row receives the same value; each row clamps it
            // to 0..100 itself.
            value = Math.Round(value, 2);

            foreach (var item in list)
            {
                // false keeps each row from calling PercentalDiscountManuallyChanged, which would
                // reset the state to Calculated after every row.
                item.SetPercentalDiscountManually(value, false);
            }

            // Marks the summary value as entered rather than averaged.
            PercentalState = DiscountTextBoxState.Manually;
            RaisePropertyChanged(() => PercentalDiscount);
        }
    }

}

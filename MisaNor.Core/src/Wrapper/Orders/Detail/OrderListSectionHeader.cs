/*
 * Section header row in the order list that sits under an OrderListHeader and reports its
 * section's totals. Its money and amount figures are read from the shared OrderListSectionSummary
 * on each access, falling back to zero when none is attached. Its open state combines its own flag
 * with the parent header's, and its visibility follows the parent alone.
 */
using NodaMoney;

namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public class OrderListSectionHeader : OrderListTemplate,
        ICloseable, IVisibility
    {
        private bool _isOpen;

        public string Name { get; set; }
        public string SectionId { get; set; }
        public Money Total
        {
            get => SectionSummary?.Total ?? Money.Euro(0);
        }
        public decimal FreeGoods
        {
            get => decimal.Zero;
        }
        public decimal TotalDiscount
        {
            get => PercentalDiscount + FreeGoods;
        }
        public Money GrossPrice { get; set; }
        public int AmountFree
        {
            get => SectionSummary?.AmountFree ?? 0;
            set
            {
                // The setters write straight into SectionSummary, so one must be assigned before
                // AmountFree or AmountFeeBased is set.
                SectionSummary.AmountFree = value;
            }
        }
        public int AmountFeeBased
        {
            get => SectionSummary?.AmountFeeBased ?? 0;
            set
            {
                SectionSummary.AmountFeeBased = value;
            }
        }
        public decimal PercentalDiscount
        {
            get => SectionSummary?.PercentalDiscount ?? decimal.Zero;
        }

        public bool IsOpen
        {
            get
            {
                // Open only when a parent exists and both it and this section are open; a missing
                // header reads as closed.
                return Header != null && Header.IsOpen && _isOpen;
            }

            set
            {
                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
                // The summary-backed figures are renotified so bound views refresh them when the
                // section expands or collapses.
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => AmountFeeBased);
                RaisePropertyChanged(() => AmountFree);
                RaisePropertyChanged(() => PercentalDiscount);
            }
        }
        public bool ShowPrineroRed { get; set; }
        public OrderListSectionSummary SectionSummary { get; set; }
        public OrderListHeader Header { get; set; }

        public bool IsVisible
        {
            get
            {
                return Header == null || Header.IsOpen;
            }
            set
            {

            }
        }

        public OrderListSectionHeader(string name, string sectionId, OrderListHeader header)
        {
            Name = name;
            Header = header;
            SectionId = sectionId;
            _isOpen = true;
            ShowPrineroRed = false;
        }

    }

}

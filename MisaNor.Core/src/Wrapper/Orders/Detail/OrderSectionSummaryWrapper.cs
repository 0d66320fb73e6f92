/*
 * Summarises one order section's money figures and expresses each as a percentage of TotalMoney.
 * The amounts are set from outside. The cash discount, total discount and total free-type amounts
 * are derived from them on each read. Every percentage property divides its amount by TotalMoney,
 * scales by 100 and rounds to two decimals, and a zero TotalMoney yields 0 instead of dividing.
 */
using System;
using NodaMoney;


namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public class OrderSectionSummaryWrapper
    {
        public string SectionId { get; set; }
        public string SectionName { get; set; }
        public Money TotalMoney { get; set; }

        public Money CashDiscountMoney
        {
            get
            {
                // Cash discount is the gap between gross and net sales, always built in euros:
                // gross 100 and net 97 give 3.
                return Money.Euro(GrossSalesMoney.Amount - NetSalesMoney.Amount);
            }
        }
        public Money DeliveryCosts { get; set; }

        public decimal CashDiscountPercental
        {
            get
            {
                // Guards the division below; the same zero check repeats in each percentage
                // property.
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(CashDiscountMoney, TotalMoney);
                // Example: a cash discount of 3 on a total of 200 gives 0.015, which becomes 1.5
                // after multiplying by 100.
                return Math.Round(tmp * 100, 2);
            }
        }

        public Money FreeTypeGoodDiscountMoney { get; set; }

        public decimal FreeTypeDiscountPercental
        {
            get
            {
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(FreeTypeGoodDiscountMoney,
                    TotalMoney);
                return Math.Round(tmp * 100, 2);
            }
        }

        public Money TotalDiscountMoney
        {
            get
            {
                // Combines the derived cash discount with the free-goods discount, so it changes
                // whenever the gross, net or free-goods amounts change.
                return Money.Add(CashDiscountMoney, FreeTypeGoodDiscountMoney);
            }
        }

        public decimal TotalDiscountPercental
        {
            get
            {
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(TotalDiscountMoney, TotalMoney);
                // Math.Round uses banker's rounding by default, so a ratio of 0.12345 becomes
                // 12.34, not 12.35.
                return Math.Round(tmp * 100, 2);
            }
        }

        public Money FreeTypeSampleMoney { get; set; }
        public decimal FreeTypeSamplePercental
        {
            get
            {
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(FreeTypeSampleMoney, TotalMoney);
                return Math.Round(tmp * 100, 2);
            }
        }

        public Money FreeTypeReplacementMoney { get; set; }

        public decimal FreeTypeReplacementPercental
        {
            get
            {
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(FreeTypeReplacementMoney,
                    TotalMoney);
                return Math.Round(tmp * 100, 2);
            }
        }
        
        public Money TotalFreeTypeMoney
        {
            get
            {
                // Sums the three free-type amounts (goods discount, replacement and sample); the
                // cash discount is not part of this total.
                return Money.Add(
                    Money.Add(FreeTypeGoodDiscountMoney,
                                FreeTypeReplacementMoney),
                            FreeTypeSampleMoney);
            }
        }

        public decimal TotalFreeTypePercental
        {
            get
            {
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(
                    TotalFreeTypeMoney,
                    TotalMoney);
                return Math.Round(tmp * 100, 2);
            }
        }

        public Money GrossSalesMoney { get; set; }

        public decimal GrossSalesPercental
        {
            get
            {
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(GrossSalesMoney,
                    TotalMoney);
                return Math.Round(tmp * 100, 2);
            }
        }

        public Money NetSalesMoney { get; set; }

        public decimal NetSalesPercental
        {
            get
            {
                if (TotalMoney.Amount == 0)
                    return 0;

                decimal tmp = Money.Divide(NetSalesMoney,
                    TotalMoney);
                return Math.Round(tmp * 100, 2);
            }
        }
    

    }
}

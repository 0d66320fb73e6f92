/*
 * Computes meal allowances and refund figures for travel reports. GetAdditionalMealAllowance picks
 * an allowance tier from the travel segments. GetTotalRefunding then subtracts the provided meals
 * from that allowance and builds the line items. GetCateringConditions supplies the rates both of
 * them read through options.Conditions. Rates come from the database table, with built-in
 * fallbacks when no stored row applies.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using NodaMoney;

namespace MisaNor.Core.Services.Reports
{
    public class CateringService : DatabaseAware, ICateringService
    {
        public CateringService(IDatabaseConnectionService connectionService) : base(connectionService)
        {
        }

        public Money GetAdditionalMealAllowance(CateringOptions options)
        {
            // With no segments there is no travel time, so the zero tier is returned before the
            // segment index accesses below.
            if (options.Segments == null || options.Segments.Count == 0)
            {
                return options.Conditions.ZeroAllowance;
            }
            // Durations are summed across segments and the break is removed; gaps between segments
            // don't count. Example: 07:00–12:00 and 13:00–17:30 with a 15-minute break gives 9h15,
            // so totalHours is 9 and totalMinutes is 15.
            var totalTicks = options.Segments.Sum(travelSegment => (travelSegment.End - travelSegment.Start).Ticks);
            totalTicks -= TimeSpan.FromMinutes(options.BreakMinutes).Ticks;
            int totalHours = (int)Math.Floor(TimeSpan.FromTicks(totalTicks).TotalHours);
            int totalMinutes = TimeSpan.FromTicks(totalTicks).Minutes;
            var start = options.Segments[0].Start;
            var end = options.Segments[options.Segments.Count - 1].End;
            // The maximum is given only for a single unbroken segment that spans exactly
            // StartFullDayHour to EndFullDayHour; the float.Epsilon tolerance makes this an exact
            // match in practice.
            if (options.Segments.Count == 1 && options.BreakMinutes == 0 && Math.Abs(start.TotalHours - options.Conditions.StartFullDayHour) < float.Epsilon && Math.Abs(end.TotalHours - options.Conditions.EndFullDayHour) < float.Epsilon)
            {
                return options.Conditions.MaxAllowance;
            }
            else if (Math.Abs(start.TotalHours - options.Conditions.TwoDaysStartHour) < float.Epsilon || Math.Abs(end.TotalHours - options.Conditions.TwoDaysEndHour) < float.Epsilon)
            {
                return options.Conditions.MinAllowance;
            }
            else
            {
                // Net durations from just over 8 hours up to under 24 get the minimum: exactly
                // 8h00 yields zero and 8h01 yields the minimum. A total of 24 hours or more that
                // missed the full-day branch also ends at zero.
                if (totalHours >= 8 && totalHours < 24)
                {
                    if (totalHours == 8)
                    {
                        if (totalMinutes > 0)
                            return options.Conditions.MinAllowance;
                    }
                    else
                        return options.Conditions.MinAllowance;
                }
            }
            return options.Conditions.ZeroAllowance;
        }

        public RefundingWrapper GetTotalRefunding(CateringOptions options, Money additionalMealAllowance)
        {
            var wrapper = new RefundingWrapper();
            wrapper = SubtractCatering(options, additionalMealAllowance, wrapper);
            // This is inserted at index 0 after SubtractCatering has inserted its deductions line,
            // so the allowance line ends up first, followed by the deductions, the meals and
            // finally the total.
            if (wrapper.CateringCosts.Amount > 0)
            {
                wrapper.Values.Insert(0, new RefundingItem("Verpflegungsmehraufwand", wrapper.CateringCosts, CateringTypes.CateringCosts));
            }
            if (options.Charges.Amount != 0)
            {
                wrapper.Values.Add(new RefundingItem("Summe gesamt", options.Charges, CateringTypes.Receipt));
            }
            return wrapper;
        }

        public async Task<CateringConditions> GetCateringConditions(DateTime date, CancellationToken cancellationToken = default)
        {
            // This only selects which built-in fallback applies; a stored row takes precedence
            // whenever one matches.
            DateTime dateForNewPrices = new DateTime(2020, 1, 1);
            var defaultOptions = date < dateForNewPrices
            ? new CateringConditions()
            {
                Id = -1,
                EffectiveFrom = DateTime.UtcNow.AddYears(-200),
                MaxAllowanceValue = 24m,
                MinAllowanceValue = 12m,
                StartFullDayHour = 0,
                EndFullDayHour = 24,
                TwoDaysStartHour = 0,
                TwoDaysEndHour = 24,
                ZeroAllowanceValue = 0m,
                AllowanceBreakfastAmountValue = 4.8m,
                AllowanceLunchAmountValue = 9.6m,
                AllowanceDinnerAmountValue = 9.6m,
                BreakfastAmountValue = 2.0m,
                LunchAmountValue = 4.0m,
                DinnerAmountValue = 4.0m
            }
            : new CateringConditions()
            {
                Id = -1,
                EffectiveFrom = DateTime.UtcNow.AddYears(-200),
                MaxAllowanceValue = 28m,
                MinAllowanceValue = 14m,
                StartFullDayHour = 0,
                EndFullDayHour = 24,
                TwoDaysStartHour = 0,
                TwoDaysEndHour = 24,
                ZeroAllowanceValue = 0m,
                AllowanceBreakfastAmountValue = 5.6m,
                AllowanceLunchAmountValue = 11.2m,
                AllowanceDinnerAmountValue = 11.2m,
                BreakfastAmountValue = 2.0m,
                LunchAmountValue = 4.0m,
                DinnerAmountValue = 4.0m
            };
            // The whole table is read, and the last row in the returned order whose EffectiveFrom
            // is not after date wins. Correct selection therefore depends on rows coming back
            // sorted by EffectiveFrom.
            var conditions = await MainConnection.GetTable<CateringConditions>(cancellationToken: cancellationToken);
            var result = conditions.LastOrDefault(item => date.CompareTo(item.EffectiveFrom) >= 0);
            return result ?? defaultOptions;
        }

        RefundingWrapper SubtractCatering(CateringOptions options, Money additionalMealAllowance, RefundingWrapper wrapper)
        {
            // Meal deduction rates switch to the Allowance* amounts when an allowance is granted;
            // otherwise the plain meal amounts apply.
            Money breakfast = additionalMealAllowance.Amount > 0 ? options.Conditions.AllowanceBreakfastAmount : options.Conditions.BreakfastAmount;
            Money lunch = additionalMealAllowance.Amount > 0 ? options.Conditions.AllowanceLunchAmount : options.Conditions.LunchAmount;
            Money dinner = additionalMealAllowance.Amount > 0 ? options.Conditions.AllowanceDinnerAmount : options.Conditions.DinnerAmount;
            Money subtractions = Money.Euro(0);

            if (options.Breakfast)
            {
                subtractions = subtractions + breakfast;
                wrapper.Values.Add(new RefundingItem("\tFrühstück", breakfast * -1, CateringTypes.Breakfast));
            }
            if (options.Lunch)
            {
                subtractions = subtractions + lunch;
                wrapper.Values.Add(new RefundingItem("\tMittagessen", lunch * -1, CateringTypes.Lunch));
            }
            if (options.Dinner)
            {
                subtractions = subtractions + dinner;
                wrapper.Values.Add(new RefundingItem("\tAbendessen", dinner * -1, CateringTypes.Dinner));
            }
            // Deductions are capped at the allowance, or at MinAllowance when none is granted,
            // while the individual meal lines keep their uncapped amounts. Example: an allowance
            // of 14 with breakfast 5.60 and lunch 11.20 (16.80 together) is capped at 14.
            Money maxSubtractions = additionalMealAllowance.Amount > 0 ? additionalMealAllowance : options.Conditions.MinAllowance;
            subtractions = subtractions.Amount < maxSubtractions.Amount ? subtractions : maxSubtractions;

            if (subtractions.Amount != 0)
            {
                wrapper.Values.Insert(0, new RefundingItem("Abzüge", subtractions * -1, CateringTypes.TotalSubtract));
            }
            wrapper.CateringCosts = additionalMealAllowance;
            // The refund is charges plus allowance minus capped deductions, floored at zero; for
            // example, charges 10 + 14 − 14 = 10.
            Money sum = options.Charges + wrapper.CateringCosts - subtractions;
            wrapper.TotalRefunding = sum.Amount > 0 ? sum : Money.Euro(0);

            return wrapper;
        }
    }
}

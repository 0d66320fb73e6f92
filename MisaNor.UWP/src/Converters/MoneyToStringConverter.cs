/*
 * Formats Money as a euro string for display and parses such a string back into Money; display
 * errors show "n.a." instead of propagating.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using NodaMoney;

namespace MisaNor.UWP.Converters
{
    public class MoneyToStringConverter : MvxValueConverter<Money, string>
    {
        private readonly string _nullReplacement = string.Empty;

        protected override string Convert(Money money, Type targetType, object parameter, CultureInfo culture)
        {
            string oMoney;
            string parameterString = parameter as string;
            // Matching is case-insensitive, so "ZeroToNA" also enables the flag; only when it is
            // set does a zero amount render as the empty replacement.
            bool zeroToNA = !string.IsNullOrWhiteSpace(parameterString) && parameterString.ToLower().Equals("zerotona");

            try
            {
                // The amount is re-wrapped as Euro before formatting, so the displayed currency is
                // always euro, whatever the value's own currency.
                oMoney = zeroToNA && money.Amount == 0 ? _nullReplacement : Money.Euro(money.Amount).ToString();
            }
            catch (Exception)
            {
                return "n.a.";
            }

            return oMoney;
        }

        protected override Money ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Money.Euro(0);

            // Everything before the first euro sign is parsed with the current culture's number
            // format; for example, "12,50 €" leaves "12,50". On a failed parse the amount stays 0.
            var parts = value.Split('€');
            decimal money = 0;
            decimal.TryParse(parts[0].Trim(), out money);
            // Unlike the null branch, which uses Money.Euro(0), this uses the single-argument
            // constructor.
            return new Money(money);
        }
    }
}

// Stand-in for NodaMoney 1.x (NodaMoney.Money): only the members MisaNor calls. Every value is in euros.
using System;
using System.Globalization;

namespace NodaMoney
{
    /// <summary>
    /// An amount of money in euros.
    /// </summary>
    public struct Money : IEquatable<Money>, IComparable<Money>, IComparable
    {
        public Money(long amount)
        {
            Amount = amount;
        }

        public Money(double amount)
        {
            Amount = Math.Round((decimal)amount, 2, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Building Money from a plain number always gives euros in this stub, whereas NodaMoney
        /// takes the currency of the current culture.
        /// </summary>
        public Money(decimal amount)
        {
            Amount = Math.Round(amount, 2, MidpointRounding.ToEven);
        }

        /// <summary>
        /// The amount in euros, rounded to cents.
        /// </summary>
        public decimal Amount { get; }

        public static Money Euro(decimal amount) => new Money(amount);

        public static Money Euro(long amount) => new Money(amount);

        public static Money Euro(double amount) => new Money(amount);

        public static Money Add(Money money1, Money money2) => new Money(money1.Amount + money2.Amount);

        public static Money Subtract(Money money1, Money money2) => new Money(money1.Amount - money2.Amount);

        public static Money Multiply(Money money, decimal multiplier) => new Money(money.Amount * multiplier);

        public static decimal Divide(Money money1, Money money2) => money1.Amount / money2.Amount;

        public static Money operator +(Money money1, Money money2) => Add(money1, money2);

        public static Money operator -(Money money1, Money money2) => Subtract(money1, money2);

        public static Money operator *(Money money, decimal multiplier) => Multiply(money, multiplier);

        public static Money operator *(decimal multiplier, Money money) => Multiply(money, multiplier);

        public static Money operator /(Money money, decimal divisor) => new Money(money.Amount / divisor);

        public static decimal operator /(Money money1, Money money2) => Divide(money1, money2);

        public static bool operator ==(Money left, Money right) => left.Equals(right);

        public static bool operator !=(Money left, Money right) => !left.Equals(right);

        public static bool operator <(Money left, Money right) => left.Amount < right.Amount;

        public static bool operator >(Money left, Money right) => left.Amount > right.Amount;

        public static bool operator <=(Money left, Money right) => left.Amount <= right.Amount;

        public static bool operator >=(Money left, Money right) => left.Amount >= right.Amount;

        public static implicit operator Money(decimal amount) => new Money(amount);

        public static implicit operator Money(long amount) => new Money(amount);

        public static explicit operator decimal(Money money) => money.Amount;

        public bool Equals(Money other) => Amount == other.Amount;

        public override bool Equals(object obj) => obj is Money other && Equals(other);

        public override int GetHashCode() => Amount.GetHashCode();

        public int CompareTo(Money other) => Amount.CompareTo(other.Amount);

        public int CompareTo(object obj) => obj is Money other ? CompareTo(other) : 1;

        /// <summary>
        /// Formats as currency in the current culture with the euro sign, e.g. "150,50 €" in de-DE.
        /// </summary>
        public override string ToString()
        {
            NumberFormatInfo format = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
            format.CurrencySymbol = "€";
            format.CurrencyDecimalDigits = 2;
            return Amount.ToString("C", format);
        }
    }
}

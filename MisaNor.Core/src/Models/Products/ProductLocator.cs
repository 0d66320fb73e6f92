/*
 * Parses and checks the digit codes that place an item in the product hierarchy. Each level's code
 * is a prefix of the next: two digits for a section, four for a group, six for a subgroup and nine
 * for a product. The static helpers check raw Id strings and cut prefixes for the model classes.
 * An instance wraps one code of exactly one of those lengths. It reports which levels the code
 * contains and whether it lies on the same branch as another code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinonor.Common;

namespace MisaNor.Core.Models.Products
{
    public class ProductLocator
    {
        public const int SectionLocatorLength = 2;
        public const int GroupLocatorLength = 4;
        public const int SubGroupLocatorLength = 6;
        public const int ProductLocatorLength = 9;

        /// <summary>
        /// Maps each level to its prefix length. The constructor's exact-length check and Kind both
        /// rely on the four lengths being distinct.
        /// </summary>
        private static readonly IDictionary<ProductTreeMemberKind, int> LengthPerKind = new Dictionary<ProductTreeMemberKind, int>
        {
            {ProductTreeMemberKind.Section, SectionLocatorLength},
            {ProductTreeMemberKind.Group, GroupLocatorLength},
            {ProductTreeMemberKind.SubGroup, SubGroupLocatorLength},
            {ProductTreeMemberKind.Product, ProductLocatorLength}
        };

        private readonly string _value;

        public static void RequiresLocator(string value, ProductTreeMemberKind kind)
        {
            RequiresCorrectLocator(value);

            var length = LengthPerKind[kind];

            // Only a minimum length is required here, so a nine-digit product code also passes as
            // a section, group or subgroup.
            SimpleContracts.Requires<InvalidOperationException>(value.Length >= length,
                $"The given locatorString is no valid product locator. MoneyValue is not long enough. Expected {length} got {value.Length}");
        }

        public static string Extract(string locatorString, ProductTreeMemberKind kind)
        {
            RequiresLocator(locatorString, kind);

            // For example, "123456789" with SubGroup gives "123456".
            return locatorString.Substring(0, LengthPerKind[kind]);
        }

        public string Section
        {
            get
            {
                RequiresKind(ProductTreeMemberKind.Section);
                return _value.Substring(0, SectionLocatorLength);
            }
        }

        public string Group
        {
            get
            {
                RequiresKind(ProductTreeMemberKind.Group);
                return _value.Substring(0, GroupLocatorLength);
            }
        }

        public string SubGroup
        {
            get
            {
                RequiresKind(ProductTreeMemberKind.SubGroup);
                return _value.Substring(0, SubGroupLocatorLength);
            }
        }

        public string Product
        {
            get
            {
                RequiresKind(ProductTreeMemberKind.Product);
                return _value.Substring(0, ProductLocatorLength);
            }
        }

        public ProductTreeMemberKind Kind
        {
            get
            {
                // The constructor ensures the length matches one entry, so First always finds it:
                // a six-digit code reports SubGroup.
                return LengthPerKind
                    .First(pair => pair.Value == _value.Length)
                    .Key;
            }
        }

        public bool HasSection { get { return ContainsKind(ProductTreeMemberKind.Section); } }
        public bool HasGroup { get { return ContainsKind(ProductTreeMemberKind.Group); } }
        public bool HasSubGroup { get { return ContainsKind(ProductTreeMemberKind.SubGroup); } }
        public bool HasProduct { get { return ContainsKind(ProductTreeMemberKind.Product); } }

        public bool ContainsKind(ProductTreeMemberKind kind)
        {
            var length = LengthPerKind[kind];
            // Containment goes by length alone: a nine-digit code contains every level, a
            // two-digit code only Section.
            return _value.Length >= length;
        }

        public ProductLocator(string locatorString)
        {
            RequiresCorrectLocator(locatorString);
            // Unlike RequiresLocator, construction demands an exact level length, so a five-digit
            // string is rejected.
            SimpleContracts.Requires<ArgumentException>(LengthPerKind.Values.Contains(locatorString.Length),
                "The given locatorString is no valid product locator. Given string matches no valid locator length");

            _value = locatorString;
        }

        private static void RequiresCorrectLocator(string value)
        {
            SimpleContracts.RequiresNotNull(value);

            for (int i = 0; i < value.Length; i++)
            {
                // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
                if (!char.IsDigit(value, i))
                {
                    throw
                        new ArgumentException(
                            $"The given locatorString is no valid product locator. Character {i} is no digit");
                }
            }
        }

        private void RequiresKind(ProductTreeMemberKind kind)
        {
            SimpleContracts.Requires<InvalidOperationException>(ContainsKind(kind),
                $"This ProductLocator is not of kind {kind}");
        }

        public bool Intersect(ProductLocator that)
        {
            SimpleContracts.RequiresNotNull(that);

            var thisLocator = _value;
            var thisLength = _value.Length;
            var thatLocator = that._value;
            var thatLength = thatLocator.Length;
            // Two codes intersect when the shorter is a prefix of the longer, so they lie on one
            // branch. "1234" and "123456789" intersect, while "1235" and "123456789" do not. Equal
            // lengths need an exact match.
            if (thisLength < thatLength)
            {
                return thisLocator.Equals(thatLocator.Substring(0, thisLength));
            }
            else if (thisLength > thatLength)
            {
                return thisLocator.Substring(0, thatLength).Equals(thatLocator);
            }
            else
            {
                return thisLocator.Equals(thatLocator, StringComparison.Ordinal);
            }
        }
    }
}

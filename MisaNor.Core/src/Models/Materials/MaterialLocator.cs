/*
 * Validates and splits material locator strings: a two-character code for a section or a
 * three-character code for a group, where the group code begins with its section code. The static
 * RequiresLocator and Extract check a raw string and return a prefix. An instance wraps a checked
 * string and reports its kind and prefixes. LengthPerKind ties each kind to its length and drives
 * every length test.
 */
using System.Collections.Generic;
using System.Linq;
using Prinonor.Common;


namespace MisaNor.Core.Models.Materials
{
    public class MaterialLocator
    {
        public string Section
        {
            get
            {
                RequiresKind(MaterialTreeMemberKind.Section);
                return _value.Substring(0, SectionLocatorLength);
            }
        }

        public string Group
        {
            get
            {
                RequiresKind(MaterialTreeMemberKind.Group);
                return _value.Substring(0, GroupLocatorLength);
            }
        }

        public MaterialTreeMemberKind Kind
        {
            get
            {
                // The constructor admits only lengths 2 and 3, which LengthPerKind maps to Section
                // and Group, so a match is always found.
                return LengthPerKind.First(pair => pair.Value == _value.Length).Key;
            }
        }

        public bool HasSection { get { return ContainsKind(MaterialTreeMemberKind.Section); } }
        public bool HasGroup { get { return ContainsKind(MaterialTreeMemberKind.Group); } }

        public bool ContainsKind(MaterialTreeMemberKind kind)
        {
            int length = LengthPerKind[kind];

            // A group locator also contains its section, since 3 ≥ 2, but a section locator does
            // not contain a group.
            return _value.Length >= length;
        }

        public MaterialLocator(string locatorString)
        {
            RequiresCorrectLocator(locatorString);
            _value = locatorString;
        }

        public const int SectionLocatorLength = 2;
        public const int GroupLocatorLength = 3;

        private readonly string _value;

        private static void RequiresCorrectLocator(string value)
        {
            SimpleContracts.RequiresNotNull(value);
            // Null and any length other than 2 or 3 are rejected through SimpleContracts with
            // ArgumentException.
            SimpleContracts.Requires<System.ArgumentException>((value.Length == SectionLocatorLength) || (value.Length == GroupLocatorLength), string.Format("The given locatorString is no valid material locator. The string has to be of length {0} or {1}", SectionLocatorLength, GroupLocatorLength));
            // The first two characters may be any character for which char.IsLetterOrDigit is
            // true, so non-ASCII letters and digits also pass.
            for (var i = 0; i < SectionLocatorLength; i++)
            {
                SimpleContracts.Requires<System.ArgumentException>(char.IsLetterOrDigit(value, i), string.Format("The given locatorString is no valid material locator. Character {0} is no Letter or Digit", i));
            }
            if (value.Length != GroupLocatorLength)
                return;

            for (var i = SectionLocatorLength; i < GroupLocatorLength; i++)
            {
                var c = value[i];
                // The third character must lie in the range 'A' to 'Z', so "12a" and "123" are
                // rejected.
                SimpleContracts.Requires<System.ArgumentException>((c.CompareTo('A') >= 0) && !(c.CompareTo('Z') > 0), string.Format("The given locatorString is no valid material locator. Character {0} is no uppercase letter", i));
            }
        }

        private void RequiresKind(MaterialTreeMemberKind kind)
        {
            SimpleContracts.Requires<System.InvalidOperationException>(ContainsKind(kind), string.Format("This MaterialLocator is not of kind {0}", kind.ToString()));
        }

        public static void RequiresLocator(string value, MaterialTreeMemberKind kind)
        {
            RequiresCorrectLocator(value);
            var length = LengthPerKind[kind];
            // After the format check this tests only the length. Asking for Section therefore
            // accepts both "12" and "12A", while Group needs all three characters.
            SimpleContracts.Requires<System.InvalidOperationException>(value.Length >= length, string.Format("The given locatorString is no valid material locator. MoneyValue is not long enough. Expected {0} got {1}", length, value.Length));
        }

        public static string Extract(string locatorString, MaterialTreeMemberKind kind)
        {
            RequiresLocator(locatorString, kind);
            // Returns the prefix for the kind: Extract("12A", Section) gives "12", while
            // Extract("12", Group) fails the length check.
            return locatorString.Substring(0, LengthPerKind[kind]);
        }

        private static readonly IDictionary<MaterialTreeMemberKind, int> LengthPerKind = new Dictionary<MaterialTreeMemberKind, int>()
        {
            {MaterialTreeMemberKind.Section, SectionLocatorLength},
            {MaterialTreeMemberKind.Group, GroupLocatorLength}
        };
    }
}

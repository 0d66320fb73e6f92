using System.Text.RegularExpressions;

namespace Prinonor.Common
{
    /// <summary>
    /// Checks of values typed in by the user.
    /// </summary>
    public static class Validation
    {
        private static readonly Regex EmailAddressRegex = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");

        /// <summary>
        /// True for an address of the form local@domain.tld without spaces, e.g.
        /// "max@example.de". Null and empty text are not valid; callers that allow an empty
        /// address check for it themselves.
        /// </summary>
        public static bool IsValidEmailAddress(string address)
        {
            return address != null && EmailAddressRegex.IsMatch(address);
        }
    }
}

/*
 * Provides suffix-matching helpers. A word is checked against a suffix list, the first matching
 * suffix is reported, and a caller-supplied inflection runs only when some suffix matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Prinonor.Common.Strings.Pluralization
{
    internal static class PluralizationServiceUtil
    {
        internal static bool DoesWordContainSuffix(string word, IEnumerable<string> suffixes, CultureInfo culture)
        {
            // Matching is a case-sensitive EndsWith under the thread's current culture.
            if (suffixes.Any(s => word.EndsWith(s, StringComparison.CurrentCulture)))
            {
                return true;
            }
            return false;
        }

        internal static bool TryGetMatchedSuffixForWord(string word, IEnumerable<string> suffixes, CultureInfo culture, out string matchedSuffix)
        {
            matchedSuffix = null;
            if (DoesWordContainSuffix(word, suffixes, culture))
            {
                // When several suffixes match, list order decides the result. With suffixes {"s",
                // "es"} and the word "boxes", "s" is returned because it comes first.
                matchedSuffix = suffixes.First(s => word.EndsWith(s, StringComparison.CurrentCulture));
                return true;
            }
            return false;
        }


        internal static bool TryInflectOnSuffixInWord(string word, IEnumerable<string> suffixes, Func<string, string> operationOnWord, CultureInfo culture, out string newWord)
        {
            newWord = null;
            string matchedSuffix;
            if (TryGetMatchedSuffixForWord(word, suffixes, culture, out matchedSuffix))
            {
                // The operation receives the whole word, not the matched suffix, so it must strip
                // or replace the ending itself. By this point the suffix list has been enumerated
                // twice.
                newWord = operationOnWord(word);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

/*
 * Pluralize and Singularize check the same tables and rules in mirrored order, and IsPlural and
 * IsSingular are round trips through both. Each fixed ending is tried in turn, and the first one
 * the suffix helper accepts settles the word.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prinonor.Common.Strings.Pluralization
{
    /// <summary>
    /// English plurals: a small table of irregular and uninflected words, otherwise the regular
    /// rules (box → boxes, city → cities, order → orders). Tables are matched on the whole word,
    /// ignoring case; the regular rules expect lower-case endings.
    /// </summary>
    public class EnglishPluralizationService : PluralizationService
    {
        private static readonly Dictionary<string, string> IrregularPlurals = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "man", "men" },
            { "woman", "women" },
            { "child", "children" },
            { "person", "people" },
            { "mouse", "mice" },
            { "foot", "feet" },
            { "tooth", "teeth" },
            { "goose", "geese" },
        };

        /// <summary>
        /// Reverses the irregular table. ToDictionary throws if two irregular words share one
        /// plural, so new entries need distinct plurals.
        /// </summary>
        private static readonly Dictionary<string, string> IrregularSingulars =
            IrregularPlurals.ToDictionary(pair => pair.Value, pair => pair.Key, StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> Uninflected = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "sheep", "fish", "deer", "series", "species", "news", "information", "equipment",
        };

        private static readonly string[] SibilantEndings = { "s", "x", "z", "ch", "sh" };

        private static readonly string[] SibilantPluralEndings = { "sses", "xes", "zes", "ches", "shes" };

        /// <summary>
        /// The twenty consonants with "y" appended, so "city" becomes "cities" while a vowel before
        /// the y, as in "day", falls through to "days".
        /// </summary>
        private static readonly string[] ConsonantYEndings = "bcdfghjklmnpqrstvwxz".Select(c => c + "y").ToArray();

        public EnglishPluralizationService()
        {
            // This culture is handed to every suffix check in both directions.
            Culture = new CultureInfo("en");
        }

        public override bool IsPlural(string word)
        {
            // "boxes" singularizes to "box", which pluralizes back to "boxes", so it is true. An
            // uninflected word such as "sheep" is true here and in IsSingular.
            return Pluralize(Singularize(word)) == word;
        }

        public override bool IsSingular(string word)
        {
            return Singularize(Pluralize(word)) == word;
        }

        public override string Pluralize(string word)
        {
            // An irregular plural such as "men" is returned unchanged rather than getting another
            // "s".
            if (Uninflected.Contains(word) || IrregularSingulars.ContainsKey(word))
            {
                return word;
            }
            string newWord;
            if (IrregularPlurals.TryGetValue(word, out newWord)
                || PluralizationServiceUtil.TryInflectOnSuffixInWord(word, ConsonantYEndings, w => w.Substring(0, w.Length - 1) + "ies", Culture, out newWord)
                || PluralizationServiceUtil.TryInflectOnSuffixInWord(word, SibilantEndings, w => w + "es", Culture, out newWord))
            {
                return newWord;
            }
            return word + "s";
        }

        public override string Singularize(string word)
        {
            if (Uninflected.Contains(word) || IrregularPlurals.ContainsKey(word))
            {
                return word;
            }
            string newWord;
            // "ies" comes before the sibilant endings and "ss" before the bare "s". So "cities"
            // gives "city", "classes" gives "class" through "sses", and "class" keeps its "ss"
            // instead of losing its last letter.
            if (IrregularSingulars.TryGetValue(word, out newWord)
                || PluralizationServiceUtil.TryInflectOnSuffixInWord(word, new[] { "ies" }, w => w.Substring(0, w.Length - 3) + "y", Culture, out newWord)
                || PluralizationServiceUtil.TryInflectOnSuffixInWord(word, SibilantPluralEndings, w => w.Substring(0, w.Length - 2), Culture, out newWord)
                || PluralizationServiceUtil.TryInflectOnSuffixInWord(word, new[] { "ss" }, w => w, Culture, out newWord)
                || PluralizationServiceUtil.TryInflectOnSuffixInWord(word, new[] { "s" }, w => w.Substring(0, w.Length - 1), Culture, out newWord))
            {
                return newWord;
            }
            return word;
        }
    }
}

/*
 * Abstract base for word inflection services. Its factory picks an implementation from the
 * culture's two-letter language name.
 */
using System;
using System.Globalization;

namespace Prinonor.Common.Strings.Pluralization
{
    public abstract class PluralizationService
    {
        public CultureInfo Culture { get; protected set; }

        public static PluralizationService CreateService(CultureInfo culture)
        {
            SimpleContracts.Requires(culture != null);

            // Any English culture, such as en-US or en-GB, maps to EnglishPluralizationService.
            // Every other language throws NotImplementedException.
            if (culture.TwoLetterISOLanguageName == "en")
            {
                return new EnglishPluralizationService();
            }
            else
            {
                throw new NotImplementedException("We don't support locales other than english yet");
            }
        }

        public abstract bool IsPlural(string word);

        public abstract bool IsSingular(string word);

        public abstract string Pluralize(string word);

        public abstract string Singularize(string word);
    }
}

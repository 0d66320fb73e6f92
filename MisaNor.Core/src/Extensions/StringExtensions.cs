/*
 * String helpers for displaying numbers, filling endpoint templates, parsing hour:minute text and
 * joining query conditions. GetSeperatedText and AddTwoDecimals parse with decimal.TryParse in the
 * current culture and reformat with group separators. GetEndpoint replaces {Name} placeholders
 * with values from properties marked with EndpointVariableAttribute. Combine joins two non-blank
 * parts with a keyword such as AND or OR.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MisaNor.Core.Annotations;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Parsing ignores the culture argument and uses the current culture; the argument only
        /// affects formatting. Text that does not parse is returned unchanged.
        /// </summary>
        public static string GetSeperatedText(this string text, bool allowDecimal = true, CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;

            if(!decimal.TryParse(text, out var @decimal))
                return text;

            var result = string.Format(culture, "{0:N}", @decimal);
            // Splitting on the culture's decimal separator drops the formatted decimals.
            var splitted = result.Split(new[] { culture.NumberFormat.NumberDecimalSeparator }, StringSplitOptions.None);
            result = splitted[0];

            // Decimals are copied from the first comma of the input rather than reformatted: with
            // de-DE as the current culture, 1234,5 becomes 1.234 and then 1.234,5.
            if (allowDecimal && text.Contains(","))
			{
                var seperatorIndex = text.IndexOf(",", StringComparison.Ordinal);
                var length = text.Length - seperatorIndex;
                var decimals = text.Substring(seperatorIndex, length);
                result += decimals;
			}

            return result;
        }

        public  static string GetEndpoint<T>(this string endpoint, Type type, T item) where T : class
        {
            var result = endpoint;
            
            // Property names come from type while values are read from item, so item must be of
            // that type or a subtype.
            var props = type.GetProperties();
            foreach (var prop in props)
            {
                var att = prop.GetCustomAttribute<EndpointVariableAttribute>();
                if (att == null)
                    continue;

                var variable = "{" + att.Name + "}";
                var value = prop.GetValue(item);
                result = result.Replace(variable, value.ToString());
            }

            return result;
        }

        public static string AddTwoDecimals(this string text)
        {
            // Blank text gives 0. Parseable text is formatted with two decimals, so 12,5 under
            // de-DE becomes 12,50.
            if (string.IsNullOrWhiteSpace(text))
			{
                return "0";
			}
            var result = text;

            if (decimal.TryParse(result, out var d))
                result = d.ToString("N2",
                    CultureInfo.CurrentCulture);

            // Counting first sizes the buffer for the kept characters: digits, comma, minus and
            // point.
            var count =
                (result.Cast<char>()).Count(singleChar => (char.IsDigit(singleChar) || singleChar.Equals(',') || singleChar.Equals('-')) || singleChar.Equals('.'));

            var filtered = new char[count];
            var index = 0;
            for (var i = 0; i < result.Length; i++)
            {
                if (char.IsDigit(result[i]) || result[i].Equals(',') || result[i].Equals('-') || result[i].Equals('.'))
                {
                    filtered[index++] = result[i];
                }
            }

            result = new string(filtered);

            var splittedText = result.Split(',');
            // More than one comma keeps only the first two parts, so ab1,2,3 becomes 1,2.
            if (splittedText.Length > 2)
			{
                result = splittedText[0] + "," + splittedText[1];
            }

            text = result;

            return text;
        }

        public static TimeSpan? ToTimeSpan(this string value)
		{
            TimeSpan? result = null;
            // Needs exactly one colon. The parts are not range-checked, so 0:90 gives 1 hour 30
            // minutes.
            var splitted = value.Split(':');
            if (splitted.Length != 2)
			{
                Logger.Log("value=" + value + "; splitted.length != 2", Severity.Warning);
                return null;
			}

            var first = 0;
            var second = 0;
            if (int.TryParse(splitted[0], out first) && int.TryParse(splitted[1], out second))
			{
                var firstPart = TimeSpan.FromHours(first);
                var secondPart = TimeSpan.FromMinutes(second);
                result = firstPart + secondPart;
			}
			else
			{
                Logger.Log("value=" + value + "; konnte nicht geparsed werden", Severity.Warning);
                return null;
			}

            return result;
		}

        public static string CombineWithAnd(this string first, string second)
		{
            return first.Combine(second, "AND");
		}

        public static string CombineWithOr(this string first, string second)
        {
            return first.Combine(second, "OR");
        }

        /// <summary>
        /// A blank first returns second as is, even if second is blank too. Joining a=1 and b=2
        /// with AND gives a=1 AND b=2.
        /// </summary>
        public static string Combine(this string first, string second, string seperator)
		{
            if (string.IsNullOrWhiteSpace(first))
                return second;
            else if (string.IsNullOrWhiteSpace(second))
            {
                return first;
            }
            else
            {
                return $"{first} {seperator} {second}";
            }
                
		}

        public static bool CompareStringIgnoringWhitespace(this string first, string second, StringComparison stringComparison = StringComparison.CurrentCulture)
		{
            // Only spaces are removed; tabs and newlines survive except at the ends. Null equals
            // null but not an empty string.
            var frist = first?.Replace(" ", "")?.Trim();
            var sec = second?.Replace(" ", "")?.Trim();
            return string.Equals(frist, sec, stringComparison);
		}
    }
}

/*
 * Helpers that turn arbitrary text into a short alphanumeric name.
 */
using System;
using System.Text.RegularExpressions;

namespace MisaNor.Core.Utils
{
    public class StringBuilder
    {
        public const int MaxStringLength = 150;
        
        public static string CleanUrlFromSpecialCharacters(string dirtyString)
        {
            // Removes every character other than ASCII letters and digits, e.g. "a/b-1.png"
            // becomes "ab1png", and then caps the length at 150.
            var result = Regex.Replace(dirtyString, "[^A-Za-z0-9]", "");
            return Truncate(result);
        }
        
        public static string Truncate(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;
            return value.Length <= MaxStringLength ? value : value.Substring(0, MaxStringLength);
        }
    }
}

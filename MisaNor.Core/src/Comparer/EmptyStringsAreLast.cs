/*
 * Orders strings so that null and empty ones come after all others, comparing the rest ordinally.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace MisaNor.Core.Comparer
{
    [DebuggerStepThrough]
    public class EmptyStringsAreLast : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Compare("b", "") returns -1, so "b" sorts first; two empty or two non-empty values
            // fall through to CompareOrdinal.
            if (string.IsNullOrEmpty(y) && !string.IsNullOrEmpty(x))
            {
                return -1;
            }
            else if (!string.IsNullOrEmpty(y) && string.IsNullOrEmpty(x))
            {
                return 1;
            }
            return string.CompareOrdinal(x, y);
        }
    }
}

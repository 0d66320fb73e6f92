using System;
using System.Linq;

namespace Prinonor.Common.Mono
{
    /// <summary>
    /// This attribute is used to exclude code from linking
    /// in Mono for AOT compilation
    /// </summary>
    public class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Set these as named arguments, e.g. [Preserve(AllMembers = true)].
        /// </summary>
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute ()
        {
        }
    }
}

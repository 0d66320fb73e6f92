/*
 * Bit flags for targets; WithMembers is Itself | Members, 1 | 2 = 3, and Default equals Itself.
 */
using System;

namespace MisaNor.Core.Annotations
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}

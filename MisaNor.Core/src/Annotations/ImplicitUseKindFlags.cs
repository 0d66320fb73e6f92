/*
 * Bit flags meant to be combined; Default is Access | Assign |
 * InstantiatedWithFixedConstructorSignature, that is 1 | 2 | 4 = 7, leaving out 8.
 */
using System;

namespace MisaNor.Core.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}

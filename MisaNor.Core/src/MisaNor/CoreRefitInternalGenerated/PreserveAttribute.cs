/*
 * Declares an internal, sealed marker attribute that can go on classes, members, parameters and
 * other targets and is inherited by subclasses. It has no behaviour of its own, only two flags,
 * and is hidden from editor suggestions and from coverage reports.
 */
using System;
using System.Net.Http;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using Refit;



// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace
// ReSharper disable AccessToModifiedClosure

namespace MisaNor.CoreRefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage (global::System.AttributeTargets.Class | global::System.AttributeTargets.Field | global::System.AttributeTargets.Property | global::System.AttributeTargets.Method | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Struct, Inherited = true)]
    internal sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Public fields can be set by name where the attribute is applied, as in
        /// Preserve(AllMembers = true).
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}

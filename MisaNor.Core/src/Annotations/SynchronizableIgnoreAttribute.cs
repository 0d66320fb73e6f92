using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Keeps a type out of the list of synchronisable types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SynchronizableIgnoreAttribute : Attribute
    {
    }
}

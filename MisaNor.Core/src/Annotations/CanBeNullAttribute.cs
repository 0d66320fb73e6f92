using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Code-analysis hint: the value may be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class CanBeNullAttribute : Attribute
    {
    }
}

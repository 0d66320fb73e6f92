using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Reports changes of the property under the given type instead of the owning type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ChangesTypeAttribute : Attribute
    {
        public ChangesTypeAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}

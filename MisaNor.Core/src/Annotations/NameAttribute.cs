using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Display name of a synchronised type, shown in sync progress and messages.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NameAttribute : Attribute
    {
        public NameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

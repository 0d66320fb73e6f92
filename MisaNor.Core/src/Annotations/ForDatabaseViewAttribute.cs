using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Makes the property a column of the given database view type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ForDatabaseViewAttribute : Attribute
    {
        public ForDatabaseViewAttribute(Type forType)
        {
            ForType = forType;
        }

        public Type ForType { get; }
    }
}

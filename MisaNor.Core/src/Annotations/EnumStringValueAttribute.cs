using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// String code of an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumStringValueAttribute : Attribute
    {
        public EnumStringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

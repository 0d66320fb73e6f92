using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Translates between an IDoc value and a property or enum value. On a property, reading sets
    /// Value when the JSON holds IdocValue, and writing sends IdocValue when the property holds
    /// Value. On an enum field it gives the IDoc value of that member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IdocConverterAttribute : Attribute
    {
        /// <summary>
        /// Without an IdocValue the attribute is the fallback: reading maps any unlisted IDoc value
        /// to value, and writing sends null for it.
        /// </summary>
        public IdocConverterAttribute(object value)
        {
            Value = value;
        }

        public IdocConverterAttribute(string idocValue, object value)
        {
            IdocValue = idocValue;
            Value = value;
        }

        /// <summary>
        /// The value as the IDoc spells it; null for the fallback.
        /// </summary>
        public string IdocValue { get; }

        public object Value { get; }
    }
}

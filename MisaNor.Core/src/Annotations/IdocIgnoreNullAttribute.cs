using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Leaves the property out of the written JSON when it is null, or when it equals the given
    /// value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdocIgnoreNullAttribute : Attribute
    {
        private readonly object _ignoreValue;

        public IdocIgnoreNullAttribute(object ignoreValue = null)
        {
            _ignoreValue = ignoreValue;
        }

        public bool IgnoreValue(object value)
        {
            return value == null || value.Equals(_ignoreValue);
        }
    }
}

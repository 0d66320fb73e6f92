using System;
using System.Linq;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Leaves the property out when an object of one of the given types is written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdocIgnorePropertyAttribute : Attribute
    {
        private readonly Type[] _types;

        public IdocIgnorePropertyAttribute(params Type[] types)
        {
            _types = types ?? new Type[0];
        }

        /// <summary>
        /// True when type is one of the given types; subclasses do not match.
        /// </summary>
        public bool Ignore(Type type)
        {
            return _types.Contains(type);
        }
    }
}

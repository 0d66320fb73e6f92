/*
 * Converts source to the given type with Convert.ChangeType, dispatched dynamically.
 */
using System;

namespace MisaNor.Core.Extensions
{
    public static class TypeExtensions
    {
        public static object Convert(this Type dest, dynamic source)
        {
            return System.Convert.ChangeType(source, dest);
        }
    }
}

using System;
using System.Reflection;
using SQLite;

namespace Prinonor.Common.Sqlite.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The name given by the type's Table attribute, or null when it has none.
        /// </summary>
        public static string GetTableName(this Type type)
        {
            return type.GetCustomAttribute<TableAttribute>()?.Name;
        }
    }
}

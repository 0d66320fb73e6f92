using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;

namespace Prinonor.Common.Sqlite.Utils
{
    public static class ModelsDiscovery
    {
        /// <summary>
        /// The table models of an assembly: every concrete class with a Table attribute. Several
        /// of them may name the same table.
        /// </summary>
        public static IEnumerable<Type> Discover(Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition
                               && type.GetCustomAttribute<TableAttribute>() != null)
                .ToList();
        }
    }
}

/*
 * Gives reflection code the assembly that contains the Core type.
 */
using System.Reflection;

namespace MisaNor.Core
{
    public static class Core
    {
        public static Assembly Assembly { get { return typeof(Core).GetTypeInfo().Assembly; } }
    }
}

using System;

namespace Prinonor.Common
{
    /// <summary>
    /// Checks of arguments and states that throw as soon as a condition does not hold.
    /// </summary>
    public static class SimpleContracts
    {
        /// <summary>
        /// Throws an ArgumentNullException naming <paramref name="name"/> when the value is null.
        /// A value type, e.g. a DateTime, is never null and always passes.
        /// </summary>
        public static void RequiresNotNull<T>(this T value, string name = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Throws an ArgumentException with the given message when the condition is false.
        /// </summary>
        public static void Requires(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Throws a <typeparamref name="TException"/> created with the given message when the
        /// condition is false.
        /// </summary>
        public static void Requires<TException>(bool condition, string message) where TException : Exception
        {
            if (!condition)
            {
                throw (TException)Activator.CreateInstance(typeof(TException), message);
            }
        }
    }
}

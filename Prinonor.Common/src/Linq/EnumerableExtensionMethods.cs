/*
 * Provides sequence helpers that build sets and lists, concatenate inputs, run a side effect
 * during enumeration, and reorder items by random or caller-supplied sort keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinonor.Common.Linq
{
    public static class EnumerableExtensionMethods
    {
        public static ISet<TSource> ToSet<TSource>(this IEnumerable<TSource> source)
        {
            return new HashSet<TSource>(source);
        }

        public static IEnumerable<T> UnionAll<T>( params IEnumerable<T>[] enumerables)
        {
            SimpleContracts.RequiresNotNull(enumerables, "enumerables");

            // An empty argument list yields an empty array. A single sequence is returned as-is,
            // without copying, so only two or more inputs are copied into a new list.
            if (enumerables.Length == 0)
                return new T[0];

            if (enumerables.Length == 1)
                return enumerables[0];

            var res = new List<T>(enumerables[0]);
            for (var i = 1; i < enumerables.Length; i++)
                res.AddRange(enumerables[i]);

            return res;
        }

        /// <summary>
        /// This is lazy: the action runs for each item only as the result is enumerated, and it
        /// runs again on every re-enumeration.
        /// </summary>
        public static IEnumerable<T> Each<T>(this IEnumerable<T> enumerable, Action<T> function)
        {
            foreach (var item in enumerable)
            {
                function(item);
                yield return item;
            }
        }

        public static IOrderedEnumerable<T> Shuffle<T>(this IEnumerable<T> enumerable, Random random = null)
        {
            SimpleContracts.RequiresNotNull(enumerable, "enumerable");

            if (random == null)
                random = new Random();

            // OrderBy draws the random keys when it sorts, so each enumeration of the result can
            // produce a different order.
            return enumerable.OrderBy(item => random.Next());
        }

        public static IOrderedEnumerable<T> Shuffle<T>(this IEnumerable<T> enumerable, params int[] randomValues)
        {
            SimpleContracts.RequiresNotNull(enumerable, "enumerable");
            SimpleContracts.RequiresNotNull(randomValues, "randomValues");

            int i = 0;
            // Keys cycle through randomValues. For items a, b, c and values {5, 1}, the keys are
            // 5, 1, 5, giving the order b, a, c because OrderBy is stable. The counter lives in
            // the closure, so a second enumeration continues from where the first stopped.
            return enumerable.OrderBy(item => randomValues[i++ % randomValues.Length]);
        }

        public static IList<T> AsList<T>(this IEnumerable<T> enumerable)
        {
            // A source that already implements IList<T> is returned as the same object, so changes
            // go to the source. Anything else is copied into a new List.
            return enumerable as IList<T> ?? enumerable.ToList();
        }
    }
}

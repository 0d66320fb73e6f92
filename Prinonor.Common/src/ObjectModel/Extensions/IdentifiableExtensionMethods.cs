/*
 * Looks up and compares IIdentifiable items by Id, using the default equality comparer for the Id
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinonor.Common.ObjectModel.Extensions
{
    public static class IdentifiableExtensionMethods
    {
        public static IIdentifiable<T> Find<T>(this IEnumerable<IIdentifiable<T>> instances, T id)
        {
            return instances.FirstOrDefault(instance => EqualityComparer<T>.Default.Equals(instance.Id, id));
        }

        public static TResult Find<T, TResult>(this IEnumerable<IIdentifiable<T>> instances, T id)
        {
            // The cast goes through object, so a found item of another type throws
            // InvalidCastException. When nothing matches, null is cast.
            return (TResult)(object)instances.Find(id);
        }


        public static bool Equals<T>(IIdentifiable<T> a, IIdentifiable<T> b)
        {
            // If either argument is null, reading its Id throws.
            return EqualityComparer<T>.Default.Equals(a.Id, b.Id);
        }
    }
}

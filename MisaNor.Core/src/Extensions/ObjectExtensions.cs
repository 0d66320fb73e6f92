/*
 * Reflection helpers over public properties. Merge builds a new T that takes each property from
 * the first object and falls back to the second; HandleMergeZero can also treat a numeric zero as
 * missing. Copy moves same-named properties into a new instance of another type. GetChanges
 * compares two instances property by property through CompareValues and groups old/new text pairs
 * by each property's ChangesTypeAttribute type. The LoadAddress overloads fetch an Address and its
 * Location over the SQLite connection and assign the address to every writable Address property of
 * the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using NodaMoney;
using SQLiteNetExtensions.Attributes;
using MisaNor.Core.Models.Common;
using System.Threading;

namespace MisaNor.Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// When either input is null, the other is returned unchanged instead of a new instance. A
        /// non-null first that is not a T then comes back as null through the as cast.
        /// </summary>
        public static T Merge<T>(this object first, T second, bool mergeZero = false) where T : class
        {
            if (first == null)
            {
                return second;
            }
            if (second == null)
            {
                return first as T;
            }

            var targetProperties = typeof(T).GetProperties();

            // Requires a public parameterless constructor; properties left unset below keep that
            // constructor's values.
            var result = Activator.CreateInstance<T>();

            if (!(first is T firstTyped))
            {
                throw new Exception("Typen stimmen nicht überein");
            }

            foreach (var targetProperty in targetProperties)
            {
                // An exception on one property is swallowed, which leaves that property at its
                // constructor value and moves on to the next.
                try
                {

                    if (!targetProperty.CanRead || !targetProperty.CanWrite)
                    {
                        continue;
                    }

                    var firstValue = targetProperty.GetValue(firstTyped);
                    var secondValue = targetProperty.GetValue(second);
                    // Without mergeZero only null counts as missing, so a first value of 0 beats a
                    // second value of 5. With mergeZero the zero falls through and 5 is taken. A
                    // null result is never written.
                    var newValue = !mergeZero ? firstValue ?? secondValue : HandleMergeZero(targetProperty, firstValue, secondValue);
                    if (newValue != null)
                        targetProperty.SetValue(result, newValue);
                }
                catch { }
            }

            return result;
        }

        /// <summary>
        /// For decimal, double, int and float, including their nullable forms, a zero or null first
        /// value yields the second value. For Money and every other type, firstValue is returned
        /// even when it is null, so Merge leaves such a property at its constructor value.
        /// </summary>
        private static object HandleMergeZero(PropertyInfo propertyInfo, object firstValue, object secondValue)
        {
            if (firstValue is Money || secondValue is Money)
                return firstValue;

            // Null becomes the text 0 and so counts as zero: a null first and a second of 3 on an
            // int? property gives 3.
            var firstStringValue = firstValue?.ToString() ?? "0";
            var secondStringValue = secondValue?.ToString() ?? "0";

            var result = firstValue;
            var type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
            if (type == typeof(decimal))
            {
                // Values round-trip through ToString and TryParse in the current culture; if
                // either side fails to parse, firstValue is kept.
                if (decimal.TryParse(firstStringValue, out var firstDecimal) && decimal.TryParse(secondStringValue, out var secondDecimal))
                {
                    result = firstDecimal != 0 ? firstDecimal : secondDecimal;
                }
            }
            else if (type == typeof(double))
            {
                if (double.TryParse(firstStringValue, out var firstDouble) && double.TryParse(secondStringValue, out var secondDouble))
                {
                    // Only an exact zero, or a magnitude at Epsilon, counts as zero here, so 0.0
                    // and -0.0 take the second value.
                    result = Math.Abs(firstDouble) > Double.Epsilon ? firstDouble : secondDouble;
                }
            }
            else if (type == typeof(int))
            {
                if (int.TryParse(firstStringValue, out var firstInt) && int.TryParse(secondStringValue, out var secondInt))
                {
                    result = firstInt != 0 ? firstInt : secondInt;
                }
            }
            else if (type == typeof(float))
            {
                if (float.TryParse(firstStringValue, out var firstFloat) && float.TryParse(secondStringValue, out var secondFloat))
                {
                    result = Math.Abs(firstFloat) > Single.Epsilon ? firstFloat : secondFloat;
                }
            }
            return result;
        }

        /// <summary>
        /// Copiert alle Eigenschaften des Objekts in ein neues Objekt, welches was beschreibbar ist.
        /// </summary>
        public static T Copy<T>(this object obj) where T : class
        {
            // Properties come from obj's runtime type and are matched to T by name; those without
            // a readable, writable counterpart on T are skipped.
            var properties = obj.GetType().GetProperties();
            var result = Activator.CreateInstance<T>();
            foreach (var property in properties)
            {
                var targetProperty = typeof(T).GetProperty(property.Name);
                if (!(targetProperty is null) && targetProperty.CanWrite && targetProperty.CanRead)
                {
                    var value = property.GetValue(obj);
                    targetProperty.SetValue(result, value);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for a null newItem, and every change type with an empty list for a null
        /// original. Otherwise only change types with at least one differing readable property of
        /// the static type T appear, each holding one old/new pair per differing property, in
        /// property order.
        /// </summary>
        public static IDictionary<Type, List<KeyValuePair<string, string>>> GetChanges<T>(this T original, T newItem)
        {
            if (newItem == null)
            {
                Logger.Log($"[{typeof(T).Name}]: {nameof(newItem)} == null");
                return null;
            }
            if (original == null)
            {
                Logger.Log($"[{typeof(T).Name}]: {nameof(original)} == null. Alle Änderungen nehmen.");
                return GetAllChangeTypesOfItem(newItem);
            }

            IDictionary<Type, List<KeyValuePair<string, string>>> result = new Dictionary<Type, List<KeyValuePair<string, string>>>();
            var properties = typeof(T).GetProperties().ToList();
            foreach (var property in properties)
            {
                PropertyInfo targetProperty = typeof(T).GetProperty(property.Name);
                if (targetProperty == null || !targetProperty.CanRead) continue;

                var originalValue = property.GetValue(original);
                var newItemValue = property.GetValue(newItem);
                result = CompareValues<T>(originalValue, newItemValue, result, property);
            }
            return result;
        }

        /// <summary>
        /// Collects only the keys: each readable property's ChangesTypeAttribute type, or typeof(T)
        /// when the attribute is absent, mapped to an empty list.
        /// </summary>
        private static IDictionary<Type, List<KeyValuePair<string, string>>> GetAllChangeTypesOfItem<T>(T newItem)
        {
            if (newItem == null) return null;

            IDictionary<Type, List<KeyValuePair<string, string>>> result = new Dictionary<Type, List<KeyValuePair<string, string>>>();

            var properties = typeof(T).GetProperties().ToList();

            foreach (var property in properties)
            {
                PropertyInfo targetProperty = typeof(T).GetProperty(property.Name);
                if (targetProperty == null || !targetProperty.CanRead) continue;

                var att = property?.GetCustomAttribute<ChangesTypeAttribute>();
                var type = att?.Type ?? typeof(T);

                if (!result.ContainsKey(type))
                {
                    result.Add(type, new List<KeyValuePair<string, string>>());
                }
            }

            return result;
        }

        /// <summary>
        /// Values that are not collections compare with Equals, so classes without an Equals
        /// override compare by reference. Null against non-null is a change; null against null is
        /// not. Each change appends the old and new ToString texts to the dictionary passed in,
        /// which is also returned.
        /// </summary>
        private static IDictionary<Type, List<KeyValuePair<string, string>>> CompareValues<T>(this object original, object newItem, IDictionary<Type, List<KeyValuePair<string, string>>> result, PropertyInfo propertyInfo)
        {
            var att = propertyInfo?.GetCustomAttribute<ChangesTypeAttribute>();
            var type = att?.Type ?? typeof(T);
            var isNotEqual = (original != null && newItem != null && !original.Equals(newItem)) || (original == null && newItem != null) || (original != null && newItem == null);

            // Through covariance only collections of reference-type elements match here; a
            // List<int> or a string keeps the Equals verdict above.
            if (original is IEnumerable<object> orig && newItem is IEnumerable<object> newItemColl)
            {
                var cOrg = orig.ToList();
                var cNewItemColl = newItemColl.ToList();
                if (cOrg != null && cNewItemColl != null)
                {
                    var countOrg = cOrg.Count;
                    // Different lengths mean changed. Otherwise elements are compared by index
                    // until the first unequal pair, so [a, b] against [b, a] counts as changed.
                    isNotEqual = countOrg != cNewItemColl.Count(); //Count must not be same
                    for (int i = 0; !isNotEqual && i < countOrg; i++) //check if same values are at same index
                    {
                        var origPropsAtI = cOrg.ElementAt(i);
                        var newPropAtI = cNewItemColl.ElementAt(i);
                        isNotEqual = !origPropsAtI.Equals(newPropAtI);
                    }
                }
            }

            if (isNotEqual)
            {
                Logger.Log($"Geänderte Property [{propertyInfo?.Name}]: ChangesType={type.Name}; OldValue={original}; newValue={newItem}");
                var com = new KeyValuePair<string, string>(original?.ToString(), newItem?.ToString());
                if (!result.ContainsKey(type))
                {
                    result.Add(type, new List<KeyValuePair<string, string>> { com });
                }
                else
                {
                    result[type].Add(com);
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the id explicitly and has no cancellation. It returns null without touching obj
        /// when no address matches.
        /// </summary>
        [Obsolete("Sollte nicht mehr benutzt werden. Dafür LoadAddress ohne id benutzen")]
        public static async Task<Address> LoadAddress(this object obj, int? id, SQLiteAsyncConnection connection)
        {
            var address = await connection.GetItem<Address>(item => item.Id == id);
            if (address == null)
                return null;

            var location = await connection.GetItem<Location>(item => item.Id == address.LocationId);
            address.Location = location;
            var props = obj.GetType().GetProperties();
            var addressProps = props.Where(item => item.CanWrite && item.PropertyType == typeof(Address));

            foreach (var propertyInfo in addressProps)
            {
                propertyInfo.SetValue(obj, address);
            }

            return address;
        }

        /// <summary>
        /// Reads the id from the first property whose ForeignKeyAttribute points at Address, then
        /// loads the Address and its Location. Returns null for a null obj, when cancelled during
        /// the scan, or when no address matches.
        /// </summary>
        public static async Task<Address> LoadAddress(this object obj, SQLiteAsyncConnection connection, CancellationToken cancellationToken = default)
        {
            if (obj == null)
                return null;

            var properties = obj.GetType().GetProperties().ToList();
            int? id = null;

            int count = properties.Count;
            bool found = false;
            for (int i = 0; !found && i < count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return null;
                }
                var prop = properties.ElementAt(i);
                var attr = prop.GetCustomAttribute<ForeignKeyAttribute>();
                found = attr != null && attr.ForeignType == typeof(Address);
                // A non-readable key, or a value that is not an int, leaves id null while found is
                // true, so the query still runs with a null id.
                if (found && prop.CanRead)
                    id = prop.GetValue(obj) as int?;
            }
            // id is set only once a key is found, so this throws exactly when the type has no
            // Address foreign key.
            if (!id.HasValue && !found)
            {
                Logger.Log($"type={obj.GetType().Name} hat kein ForeignKey für Adressen.", Severity.Warning);
                throw new Exception($"type={obj.GetType().Name} hat kein ForeignKey für Adressen.");
            }


            var address = await connection.GetItem<Address>(item => item.Id == id, cancellationToken: cancellationToken);
            if (address == null)
            {
                if (id.HasValue)
                    Logger.Log($"type={obj.GetType().Name} Adresse mit Id={id} nicht gefunden.", Severity.Warning);
                return null;
            }


            var location = await connection.GetItem<Location>(item => item.Id == address.LocationId, cancellationToken: cancellationToken);
            address.Location = location;

            // A missing Location is only logged; the address is still assigned and returned.
            if (address.Location == null)
            {
                Logger.Log($"type={obj.GetType().Name} Adresse mit Id={id} und LocationId={address.LocationId} hat keine Location.", Severity.Warning);
            }


            var props = obj.GetType().GetProperties();
            var addressProps = props.Where(item => item.CanWrite && item.PropertyType == typeof(Address));

            foreach (var propertyInfo in addressProps)
            {
                // If cancelled here, the address is returned although only the earlier properties
                // received it.
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return address;
                }
                propertyInfo.SetValue(obj, address);
            }

            return address;

        }
    }
}

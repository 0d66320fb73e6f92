/*
 * Turns an object's public instance properties that have both a getter and a setter into a
 * string-to-string dictionary, and rebuilds an object from such a dictionary. Write sends each
 * property through ValueOf and ValueToString. The Read overloads create or take a target and push
 * each matching entry through StringToValue. Arrays become one string, joined by
 * ArrayValueSeparator and split again on reading, and each element goes through the same virtual
 * conversion methods. Other values go out by ToString and come back through the MvvmCross
 * string-to-type parser in the singleton cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.ViewModels;

namespace Prinonor.Common.MvvmCross.Collections
{
    public class DictionarySerializer : IDictionarySerializer
    {
        /// <summary>
        /// Array elements are joined and split on this text, so it must not appear inside any
        /// element's own text, or Split on reading would yield extra elements.
        /// </summary>
        private const string ArrayValueSeparator = "\u001E";

        /// <summary>
        /// Properties lacking either a getter or a setter are skipped on both write and read.
        /// </summary>
        static IEnumerable<PropertyInfo> SerializableProperties(Type type)
        {
            return type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite);
        }

        public virtual IDictionary<string, string> Write(object target, IDictionary<string, string> container = null)
        {
            if (container == null)
            {
                container = new Dictionary<string, string>();
            }

            var properties = SerializableProperties(target.GetType());
            foreach (PropertyInfo property in properties)
            {
                // This uses Add rather than the indexer, so with a Dictionary container a key that
                // is already present, for example from an earlier Write into the same container,
                // throws ArgumentException.
                container.Add(property.Name, ValueOf(property, target));
            }

            return container;
        }

        public virtual T Read<T>(IDictionary<string, string> container)
        {
            return (T) Read(typeof(T), container);
        }

        public object Read(Type type, IDictionary<string, string> container)
        {
            // The type needs a public parameterless constructor, and properties with no matching
            // key keep whatever that constructor set.
            var target = Activator.CreateInstance(type);
            return Read(target, container);
        }

        public object Read(object target, IDictionary<string, string> container)
        {
            var properties = SerializableProperties(target.GetType());
            // Keys with no matching property are ignored, and properties with no key are left
            // untouched.
            var knownProperties = properties.Where(p => container.ContainsKey(p.Name));

            foreach (PropertyInfo property in knownProperties)
            {
                var value = container[property.Name];
                // A null entry, as Write stores for a null property value, is set back as null
                // without parsing.
                if (value == null)
                {
                    property.SetValue(target, null, null);
                    continue;
                }
                
                var translatedValue = StringToValue(property.PropertyType, container[property.Name], property.Name);
                property.SetValue(target, translatedValue, null);
            }

            return target;
        }

        string ValueOf(PropertyInfo property, object target)
        {
            var value = property.GetValue(target, null);
            return value == null ? null : ValueToString(property.PropertyType, value);
        }

        protected virtual string ValueToString(Type type, object value)
        {
            if (type.IsArray)
            {
                if (!IsSuitableArrayType(type))
                {
                    return null;
                }

                var elementType = type.GetElementType();
                if (value is IEnumerable enumerable)
                {
                    IList<string> stringValues = new List<string>();
                    foreach (var obj in enumerable)
                    {
                        // A null element is added as null, which string.Join writes as an empty
                        // string, so {1, null, 3} becomes three parts with an empty middle one.
                        stringValues.Add(obj == null ? null : ValueToString(elementType, obj));
                    }

                    // For an int[] {1, 2, 3} this gives "1", "2" and "3" joined by the separator,
                    // and an empty array gives an empty string.
                    return string.Join(ArrayValueSeparator, stringValues);
                }

                return null;
            }

            return value.ToString();
        }

        protected virtual object StringToValue(Type type, string value, string propertyName)
        {
            if (type.IsArray)
            {
                if (!IsSuitableArrayType(type))
                {
                    return null;
                }
                
                var elementType = type.GetElementType();
                // An empty string is read as an empty array, so empty arrays survive a round trip.
                var stringValues = value.Length == 0 ? new string[0] : value.Split(new[] {ArrayValueSeparator}, StringSplitOptions.None);
                Array array = Array.CreateInstance(elementType, stringValues.Length);
                for (int i = 0; i < stringValues.Length; i++)
                {
                    // Each element is parsed as the element type under a name built from the
                    // property name and index, such as Ids[2].
                    object obj = StringToValue(elementType, stringValues[i], $"{propertyName}[{i}]");
                    array.SetValue(obj, i);
                }

                return array;
            }

            // Non-array values need the cache's Parser to be an MvxStringToTypeParser, and any
            // other implementation makes every such read throw InvalidCastException.
            var parser = MvxSingleton<IMvxSingletonCache>.Instance.Parser as MvxStringToTypeParser;
            if (parser == null)
            {
                throw new InvalidCastException("Unable to cast MvxSingletonCache.Instance.Parser to MvxStringToTypeParser");
            }
            return parser.ReadValue(value, type, propertyName);
        }

        private bool IsSuitableArrayType(Type type)
        {
            return true;
        }
    }

    public interface IDictionarySerializer
    {
        IDictionary<string, string> Write(object target, IDictionary<string, string> container = null);
        T Read<T>(IDictionary<string, string> container);
        object Read(Type type, IDictionary<string, string> container);
    }
}

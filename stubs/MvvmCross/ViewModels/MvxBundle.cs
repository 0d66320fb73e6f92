// Stand-in for MvvmCross 6 bundles (MvvmCross.ViewModels: IMvxBundle, MvxBundle): string name/value pairs passed to
// a view model's Init methods and saved state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using MvvmCross.Core;

namespace MvvmCross.ViewModels
{
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }

        void Write(object toStore);

        object Read(Type type);
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle() : this(null)
        {
        }

        /// <summary>
        /// The dictionary is used as is, not copied; null gives an empty one.
        /// </summary>
        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

        /// <summary>
        /// Stores each readable public property of the object as an invariant-culture string under its
        /// name, replacing an existing entry; null values are left out.
        /// </summary>
        public void Write(object toStore)
        {
            foreach (PropertyInfo property in toStore.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object value = property.GetValue(toStore);
                if (value != null)
                {
                    Data[property.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Creates the type with its parameterless constructor and sets each writable public property
        /// found in the bundle, parsed to the property type.
        /// </summary>
        public object Read(Type type)
        {
            object target = Activator.CreateInstance(type);
            IMvxStringToTypeParser parser = MvxSingletonCache.Initialize().Parser;
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite && Data.TryGetValue(property.Name, out string raw))
                {
                    property.SetValue(target, parser.ReadValue(raw, property.PropertyType, property.Name));
                }
            }

            return target;
        }
    }
}

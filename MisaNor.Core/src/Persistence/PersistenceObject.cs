/*
 * Generic holder that pairs a list of items with a string key and a dirty flag. The two-argument
 * constructor leaves IsDirty false.
 */
using System.Collections.Generic;

namespace MisaNor.Core.Persistence
{
    public class PersistenceObject<T>
    {
        public bool IsDirty { get; set; }

        public string Key { get; set; }

        public List<T> Items { get; set; }

        public PersistenceObject()
        {
        }

        public PersistenceObject(string key, List<T> items)
        {
            Items = items;
            Key = key;
        }
    }
}

/*
 * Stores objects in an in-memory dictionary keyed by string, created on the first write. Reading
 * or clearing before any write returns null or does nothing instead of failing.
 */
using System.Collections.Generic;
using System.Linq;

namespace MisaNor.Core.Services.Persistence
{
    public class PersistenceService : IPersistenceService
    {
        private IDictionary<string, object> _data;

        public void PersistData(string key, object data)
        {
            if (_data == null)
            {
                _data = new Dictionary<string, object>();
            }

            // Blank keys and null values are silently ignored, so storing null never removes an
            // entry, while an existing key is overwritten.
            if (!string.IsNullOrWhiteSpace(key) && data != null)
            {
                _data[key] = data;
            }
        }

        public object GetData(string key)
        {
            if (string.IsNullOrWhiteSpace(key) || _data == null)
                return null;

            return _data.TryGetValue(key, out var result) ? result : null;
        }

        public void ClearData(string key)
        {
            if (_data == null)
                return;

            // A null key empties the whole store; any other key, including an empty one, removes
            // only that exact entry if present.
            if (key != null)
            {
                _data.Remove(key);
                return;
            }

            _data.Clear();
        }

        public void ClearDataContainingKey(string subKey)
        {
            if (_data == null || subKey == null)
                return;

            // Contains is an ordinal, case-sensitive match. Keys are copied to a list first
            // because removing from the dictionary while enumerating Keys would throw.
            var keysToRemove = _data.Keys.Where(item => item?.Contains(subKey) == true).ToList();

            foreach (var key in keysToRemove)
            {
                _data.Remove(key);
            }
        }
    }
}

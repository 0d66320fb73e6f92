/*
 * Builds a new dictionary from several dictionaries. For each key, the value comes from the first
 * dictionary that holds it. Later duplicates and null dictionaries are skipped, and the input
 * dictionaries are only read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prinonor.Common.Linq
{
	public static class DictionaryExtensionMethods
	{
		public static IDictionary<TKey, TValue> Merge<TKey, TValue>(this IDictionary<TKey, TValue> mainDictionary, params IDictionary<TKey, TValue> [] dictionaries)
		{
			var all = dictionaries.ToList ();
			// Putting the main dictionary first gives its entries priority over every argument.
			all.Insert (0, mainDictionary);
			return Merge (all.ToArray ());
		}

		public static IDictionary<TKey, TValue> Merge<TKey, TValue>(params IDictionary<TKey, TValue>[] dictionaries)
		{
			var res = new Dictionary<TKey, TValue>();
			foreach (var d in dictionaries.Where (d => d != null)) {
				foreach (var pair in d.Where (pair => !res.ContainsKey (pair.Key))) {
					res [pair.Key] = pair.Value;
				}
			}
			return res;
		}
	}
}

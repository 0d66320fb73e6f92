/*
 * Writes list items into an MvvmCross bundle as JSON keyed by each item's ToString, and reads them
 * back. Reloading returns the original list when the bundle is empty. Otherwise it returns a new
 * list built only from bundle values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Prinonor.Common.Serializing;

using MvvmCross.ViewModels;

using Newtonsoft.Json;

namespace MisaNor.Core.Extensions
{
	public static class ListExtensions
	{
		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> list)
		{
			return new ObservableCollection<T>(list);
		}

		public static IMvxBundle SaveFiltersToBundle<T>(this List<T> list, IMvxBundle bundle)
		{
			for (int i = 0; list != null && i < list.Count; i++)
			{
				var serializer = new JsonValueSerializer();
				var serialized = serializer.Serialize(list[i]);
				bundle.Data.Add(list[i].ToString(), serialized);
			}
			return bundle;
		}

		public static List<T> ReloadFilterByStrings<T>(this List<T> list, IMvxBundle bundle)
		{
			if (bundle.Data == null || bundle.Data.Count == 0) return list;


			List<T> filteredList = new List<T>();
			var keys = bundle.Data.Keys;
			foreach (var key in keys)
			{
				// Entries that are missing, null, fail to deserialize or deserialize to null are
				// skipped, not reported.
				if (!bundle.Data.TryGetValue(key, out var serializedString) || serializedString == null)
				{
					continue;
				}

				try
				{
					var serializer = new JsonValueSerializer();
					T value = serializer.Deserialize<T>(serializedString);
					if (value != null)
						filteredList.Add(value);
				}
				catch (Exception ex)
				{

				}
			}

			return filteredList;
		}
	}
}

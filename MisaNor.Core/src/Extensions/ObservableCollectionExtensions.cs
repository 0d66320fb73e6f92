/*
 * Helpers for ObservableCollection. The Update overloads remove an item and reinsert it at its own
 * index so bound observers see it change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MisaNor.Core.Extensions
{
	public static class ObservableCollectionExtensions
	{
		public static void Update<T>(this ObservableCollection<T> collection, T item)
		{
			// IndexOf matches by Equals; an item that is not in the collection is ignored.
			var index = collection.IndexOf(item);
			if (index == -1)
				return;

			collection.RemoveAt(index);
			collection.Insert(index, item);
		}

		public static void Update<T>(this ObservableCollection<T> collection,int index)
		{
			// An index outside the collection throws from the indexer before anything is removed.
			var item = collection[index];
			collection.RemoveAt(index);
			collection.Insert(index, item);
		}

		public static ObservableCollection<T> AddRange<T>(this ObservableCollection<T> collection, ObservableCollection<T> range)
		{
			foreach (var element in range)
				collection.Add(element);
			return collection;
		}

		public static List<T> ToList<T>(this ObservableCollection<T> collection)
		{
			return collection.AsEnumerable().ToList();
		}
	}
}

using System;
using System.Collections.Generic;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Models.Synchronization
{
	/// <summary>
	/// Progress is kept per entity type by full name, in static memory only: it is shared by all
	/// callers and is lost on restart. Dictionary has no locking, so concurrent syncs must not
	/// touch these maps.
	/// </summary>
	public static class PagingHelper
	{
		/// <summary>
		/// The number of rows already synchronized per type, the X in "X/Y".
		/// </summary>
		private static readonly IDictionary<string, int> CurrentElements = new Dictionary<string, int>();
		/// <summary>
		/// The total number of rows the server reported per type, the Y in "X/Y".
		/// </summary>
		private static readonly IDictionary<string, int> ActResultCount = new Dictionary<string, int>();

		public static void ResetCurrentElements(Type type)
		{
			Logger.Debug($"{type.Name}->Resetting");
			CurrentElements.Remove(type.FullName);
		}

		/// <summary>
		/// Stores the current result count. This should be set after finishing a synchronization step
		/// </summary>
		/// <param name="type">Type of theentity which has been synchronized</param>
		/// <param name="currentElements">How many rows have been synchronized, this might be X from [currentX/actXResults] where currentX <= actXResults</param>
		public static void SetCurrentElements(Type type, int currentElements)
		{
			//just for security reasons (e.g. if we get a negative number from the server or calc error)
			currentElements = currentElements > 0 ? currentElements : 0;
			Logger.Debug($"{type.Name}->Setting {nameof(CurrentElements)} to {currentElements}");
			CurrentElements[type.FullName] = currentElements;
		}

		/// <summary>
		/// An unknown type reads as 0 rather than throwing, so the start of a sync and a reset look
		/// the same.
		/// </summary>
		public static int GetCurrentElements(Type type)
		{
			var fn = type.FullName;
			if (!CurrentElements.ContainsKey(fn))
			{
				Logger.Debug($"{type.Name}->No Elements");
				return 0;
			}

			Logger.Debug($"{type.Name}->Getting {nameof(CurrentElements)} of {CurrentElements[fn]}");
			return CurrentElements[fn];
		}

		/// <summary>
		/// Removing the key makes later reads return 0 until the count is set again.
		/// </summary>
		public static void ResetActResultCount(Type type)
		{
			Logger.Debug($"{type.Name}->Resetting");
			ActResultCount.Remove(type.FullName);
		}

		/// <summary>
		/// Stores the currently amount of result. This should be set after finishing a synchronization request to the server (e.g. an counter request)
		/// </summary>
		/// <param name="type">Type of theentity which has been synchronized</param>
		/// <param name="actCount">How many rows have been synchronized, this might be X from [currentX/actXResults] where currentX <= actXResults</param>
		public static void SetActResultCount(Type type, int actCount)
		{
			//just for security reasons (e.g. if we get a negative number from the server or calc error)
			actCount = actCount > 0 ? actCount : 0;
			Logger.Debug($"{type.Name}->Setting {nameof(ActResultCount)} to {actCount}");
			ActResultCount[type.FullName] = actCount;
		}

		/// <summary>
		/// Like GetCurrentElements, a missing entry yields 0.
		/// </summary>
		public static int GetActResultCount(Type type)
		{
			var fn = type.FullName;
			if (!ActResultCount.ContainsKey(fn))
			{
				Logger.Debug($"{type.Name}->No Elements");
				return 0;
			}

			Logger.Debug($"{type.Name}->Getting {nameof(ActResultCount)} of {ActResultCount[fn]}");
			return ActResultCount[fn];
		}
	}
}

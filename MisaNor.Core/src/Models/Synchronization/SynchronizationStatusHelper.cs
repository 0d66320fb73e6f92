/*
 * Extension that maps a SynchronizationStatus to the German label for a record's sync state.
 */
using System;

namespace MisaNor.Core.Models.Synchronization
{
	public static class SynchronizationStatusHelper
	{
		public static string StatusToString(this SynchronizationStatus status)
		{
			switch (status)
			{
				case SynchronizationStatus.Ok:
					return "gesendet";
				case SynchronizationStatus.Inserted:
					return "Neuanlage, noch änderbar";
				case SynchronizationStatus.Updated:
					return "Geändert, noch änderbar";
				case SynchronizationStatus.DeleteAfterOk:
					return "gelöscht";
				// Both delete states share the same label.
				case SynchronizationStatus.DeleteAfterUpdate:
					return "gelöscht";
				case SynchronizationStatus.Pending:
					return "Datensatz ist übertragen, nicht änderbar";
				default:
					// Any value not listed here throws ArgumentOutOfRangeException instead of
					// returning a fallback label.
					throw new ArgumentOutOfRangeException(nameof(status), status, null);
			}
		}

	}
}

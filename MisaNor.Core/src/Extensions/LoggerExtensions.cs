/*
 * Writes one message once for each Severity value, so it appears at every log level.
 */
using Prinonor.Common.Debugging;

using System;

namespace MisaNor.Core.Extensions
{
	public static class LoggerExtensions
	{
		public static void ForAll(this string message)
		{
			var values = Enum.GetValues(typeof(Severity));

			foreach (Severity value in values)
			{
				Logger.Log(message, value);
			}
		}
	}
}

/*
 * Logs a stopwatch's elapsed time, labelled by the message or else by the calling member's name,
 * only when GlobalConstants.LogStopWatches is set.
 */
using System.Runtime.CompilerServices;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Extensions
{
	public static class StopWatchExtensions
	{
		public static void Log(this Stopwatch watch,string message = null, [CallerMemberName] string caller = "Unknown")
		{
			if (GlobalConstants.LogStopWatches)
			{
				Logger.Info($"{message ?? caller} hat {watch.Elapsed} gebraucht");
			}
				
		}
	}
}

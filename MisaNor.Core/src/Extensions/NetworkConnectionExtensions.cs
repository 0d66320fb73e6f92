/*
 * Maps a connection to a short label. The checks run in order, so Wi-Fi wins over cellular, and a
 * null connection yields FEHLER.
 */
using Prinonor.MvvmCross.Plugins.NetworkConnection;


namespace MisaNor.Core.Extensions
{
	public static class NetworkConnectionExtensions
	{
		public static string GetInternetConnection(this INetworkConnection connection)
		{
			if (connection == null) return "FEHLER";

			string networkConnectionType;
			if (!connection.IsConnectedToNetwork())
			{
				networkConnectionType = "NONE";
			}
			else if (connection.IsConnectedViaWifi())
			{
				networkConnectionType = "WIFI/LAN";
			}
			else if (connection.IsConnectedViaCellular())
			{
				networkConnectionType = "SIM";
			}
			else
			{
				networkConnectionType = "UNKNOWN";
			}

			return networkConnectionType;
		}
	}
}

// The platform's stand-in for 001 NetworkConnection (Prinonor.MvvmCross.Plugins.NetworkConnection.UWP): reads this
// machine's network interfaces instead of WinRT's internet connection profile.
using System.Linq;
using System.Net.NetworkInformation;
using Prinonor.MvvmCross.Plugins.NetworkConnection;

namespace MisaNor.Host.Platform
{
    public class HostNetworkConnection : INetworkConnection
    {
        /// <summary>
        /// Connected while any interface other than loopback or a tunnel is up.
        /// </summary>
        public bool IsConnectedToNetwork()
        {
            return UpInterfaces().Any();
        }

        /// <summary>
        /// Ethernet counts here as well as Wi-Fi, as in the UWP plug-in.
        /// </summary>
        public bool IsConnectedViaWifi()
        {
            return UpInterfaces().Any(item => item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                                              || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
        }

        public bool IsConnectedViaCellular()
        {
            return UpInterfaces().Any(item => item.NetworkInterfaceType == NetworkInterfaceType.Wwanpp
                                              || item.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2);
        }

        private static NetworkInterface[] UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(item => item.OperationalStatus == OperationalStatus.Up
                               && item.NetworkInterfaceType != NetworkInterfaceType.Loopback
                               && item.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .ToArray();
        }
    }
}

/*
 * Answers whether the device has full internet access, and whether the current internet profile's
 * adapter has one of two fixed interface-type codes for each check. Nothing is cached: every call
 * re-reads the profile, and both adapter checks first require IsConnectedToNetwork.
 */
using Windows.Networking.Connectivity;

namespace Prinonor.MvvmCross.Plugins.NetworkConnection.UWP
{
    public class NetworkConnection : INetworkConnection
    {
        public NetworkConnection()
        {
        }

        public bool IsConnectedViaCellular()
        {
            // Below full internet-level connectivity this returns false, even when the adapter
            // type would match.
            if (!IsConnectedToNetwork())
                return false;

            var connectionProfile = NetworkInformation.GetInternetConnectionProfile();
            // A profile that is gone since the first check, or one with no adapter, yields false
            // instead of throwing.
            if (connectionProfile?.NetworkAdapter == null)
                return false;

            uint ianaInterfaceType = connectionProfile.NetworkAdapter.IanaInterfaceType;
            return (ianaInterfaceType == 243 || ianaInterfaceType == 244);
        }

        public bool IsConnectedViaWifi()
        {
            if (!IsConnectedToNetwork())
                return false;

            var connectionProfile = NetworkInformation.GetInternetConnectionProfile();
            if (connectionProfile?.NetworkAdapter == null)
                return false;

            uint ianaInterfaceType = connectionProfile.NetworkAdapter.IanaInterfaceType;
            return (ianaInterfaceType == 71 || ianaInterfaceType == 6);
        }

        public bool IsConnectedToNetwork()
        {
            ConnectionProfile connectionProfile = NetworkInformation.GetInternetConnectionProfile();
            if (connectionProfile == null)
                return false;

            // InternetAccess is the highest enum value, so only full access passes; LocalAccess
            // and ConstrainedInternetAccess yield false.
            var level = connectionProfile.GetNetworkConnectivityLevel();
            // various options, see here: https://docs.microsoft.com/en-au/uwp/api/windows.networking.connectivity.networkconnectivitylevel
            return (level >= NetworkConnectivityLevel.InternetAccess);
        }
    }
}

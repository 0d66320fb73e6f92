namespace Prinonor.MvvmCross.Plugins.NetworkConnection
{
    /// <summary>
    /// Tells whether the device has internet access and over which kind of connection; each
    /// platform supplies its own implementation.
    /// </summary>
    public interface INetworkConnection
    {
        bool IsConnectedToNetwork();

        bool IsConnectedViaWifi();

        bool IsConnectedViaCellular();
    }
}

/*
 * When MvvmCross loads this plugin, one shared NetworkConnection is registered as the
 * INetworkConnection singleton.
 */
using MvvmCross.Plugin;

namespace Prinonor.MvvmCross.Plugins.NetworkConnection.UWP
{
    [MvxPlugin]
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            global::MvvmCross.Mvx.IoCProvider.RegisterSingleton<INetworkConnection>(new NetworkConnection());
        }
    }
}

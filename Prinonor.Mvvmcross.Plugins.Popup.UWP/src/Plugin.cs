/*
 * Registers one shared PopupCreator as the IPopupCreator service with the MvvmCross IoC container
 * on plugin load.
 */
using MvvmCross;
using MvvmCross.Plugin;

namespace Prinonor.Mvvmcross.Plugins.Popup.UWP
{
    [MvxPlugin]
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.IoCProvider.RegisterSingleton<Prinonor.MvvmCross.Plugins.Popup.IPopupCreator>(() => new PopupCreator());
        }
    }
}

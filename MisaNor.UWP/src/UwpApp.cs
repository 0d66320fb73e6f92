/*
 * Derives the UWP application from MvvmCross's MvxApplication, pairing the platform Setup type
 * with the core App.
 */
using MvvmCross.Platforms.Uap.Views;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP
{
    public abstract class UwpApp : MvxApplication<Setup, MisaNor.Core.App>
    {
        protected UwpApp()
        {
        }
    }
}

// Stand-in for MvvmCross 6 (MvvmCross.Mvx): static access to the IoC container that MvxIoCProvider.Initialize installs.
using System;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// The current container; null until MvxIoCProvider.Initialize has run.
        /// </summary>
        public static IMvxIoCProvider IoCProvider { get; internal set; }

        [Obsolete("Use Mvx.IoCProvider.Resolve instead")]
        public static T Resolve<T>() where T : class
        {
            return IoCProvider.Resolve<T>();
        }

        [Obsolete("Use Mvx.IoCProvider.TryResolve instead")]
        public static bool TryResolve<T>(out T resolved) where T : class
        {
            return IoCProvider.TryResolve(out resolved);
        }
    }
}

// The platform's stand-in for DeviceInfoProvider (Prinonor.Common.MvvmCross.UWP.Providers, not in the snapshot):
// the host program's version, the machine name and the operating system.
using System;
using System.Runtime.InteropServices;
using Prinonor.Common.Types.DeviceInfo;

namespace MisaNor.Host.Platform
{
    public class HostDeviceInfoProvider : IDeviceInfoProvider
    {
        public Version Version => typeof(HostDeviceInfoProvider).Assembly.GetName().Version;

        public string DeviceName => Environment.MachineName;

        public string CurrentPlatform => RuntimeInformation.OSDescription;
    }
}

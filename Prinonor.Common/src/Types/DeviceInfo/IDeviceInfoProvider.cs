using System;

namespace Prinonor.Common.Types.DeviceInfo
{
    /// <summary>
    /// Tells which app version runs on which device and platform; the platform supplies it.
    /// </summary>
    public interface IDeviceInfoProvider
    {
        Version Version { get; }

        string DeviceName { get; }

        string CurrentPlatform { get; }
    }
}

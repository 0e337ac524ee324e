/*
 * Read-only device and platform facts; PlatformVersion is typed as System.Version, while
 * PlatformFull is a plain string.
 */
using System;

namespace Passwarden.App.AppServices
{
    public interface IDeviceInfo
    {
        string DeviceId { get; }

        string DeviceModel { get; }

        string Device { get; }

        string DeviceFamily { get; }

        string Platform { get; }

        Version PlatformVersion { get; }

        string PlatformFull { get; }
    }
}

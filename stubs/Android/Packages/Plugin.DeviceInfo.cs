// Stand-in for the device info plugins the app names (Plugin.DeviceInfo): this device's id is derived
// from this machine's name, its model is that name, its maker unknown (as Android reports an unset
// build field).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.DeviceInfo
{
    public interface IDevice
    {
        string DeviceId { get; }
        string Manufacturer { get; }
        string Model { get; }
    }

    public static class CrossDevice
    {
        public static IDevice Device { get; } = new HeadlessDevice();

        class HeadlessDevice : IDevice
        {
            public string DeviceId => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).Substring(0, 16).ToLowerInvariant();

            public string Manufacturer => "unknown";

            public string Model => Environment.MachineName;
        }
    }

    // Named by a using alias in the app only.
    public static class CrossDeviceInfo
    {
    }
}

// Stand-in for the Plugin.DeviceInfo package (not served here): the phone is this machine, and its
// Android version comes from the setting LORRILIN_ANDROID (10 when unset).
using System;
using System.IO;
using System.Runtime.InteropServices;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform { Unknown, Android }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static Aparelho Current { get; } = new Aparelho();
    }

    public class Aparelho
    {
        public string DeviceName => Environment.MachineName;

        public string Manufacturer => RuntimeInformation.OSDescription;

        public string Id => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;

        public string Model => RuntimeInformation.OSArchitecture.ToString();

        public Platform Platform => Platform.Android;

        public string Version => Environment.GetEnvironmentVariable("LORRILIN_ANDROID") ?? "10";

        public Version VersionNumber => System.Version.Parse(Version.Contains('.') ? Version : Version + ".0");
    }
}

// Stand-in for the device API of the Xamarin.Essentials package that the app calls (the package's netstandard build
// throws on every device call): AppInfo, DeviceInfo, DevicePlatform, Connectivity, ConnectionProfile, Launcher,
// Clipboard. The phone host implements IDeviceHost and sets DeviceHost.Current before it creates the App; every
// answer comes from it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>Implemented by the phone host: what the device knows and does.</summary>
    public interface IDeviceHost
    {
        /// <summary>The app's version as the store shows it, e.g. "1.2.0".</summary>
        string AppVersionString { get; }
        DevicePlatform Platform { get; }
        /// <summary>The active network connections.</summary>
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
        /// <summary>Opens the address in the app that handles it (browser, mail, ...).</summary>
        Task OpenAsync(Uri uri);
        Task SetClipboardTextAsync(string text);
    }

    public static class DeviceHost
    {
        private static IDeviceHost _current;

        public static IDeviceHost Current
        {
            get => _current ?? throw new NotImplementedException("No device: the phone host must set Xamarin.Essentials.DeviceHost.Current.");
            set => _current = value;
        }
    }

    public static class AppInfo
    {
        public static string VersionString => DeviceHost.Current.AppVersionString;
        public static Version Version => Version.Parse(VersionString);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DeviceHost.Current.Platform;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public static class Connectivity
    {
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => DeviceHost.Current.ConnectionProfiles;
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri) => DeviceHost.Current.OpenAsync(uri);
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text) => DeviceHost.Current.SetClipboardTextAsync(text);
    }
}

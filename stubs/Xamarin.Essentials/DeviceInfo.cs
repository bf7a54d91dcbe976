// Stand-in for Xamarin.Essentials DeviceInfo, VersionTracking, AppInfo, DeviceDisplay and
// Connectivity: this machine answers as an Android phone that is online (as an iPhone with
// CARDMANAGER_PLATFORM=iOS, read at each call, as the headless platform reads it).
using System;
using System.Linq;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Only the exact, case-sensitive value iOS selects iOS; unset or any other value answers
        /// Android.
        /// </summary>
        public static DevicePlatform Platform =>
            Environment.GetEnvironmentVariable("CARDMANAGER_PLATFORM") == "iOS" ? DevicePlatform.iOS : DevicePlatform.Android;
        public static string Model => "Headless";
        public static string VersionString => "11";
        public static Version Version => new Version(11, 0);
    }

    public static class VersionTracking
    {
        const string Key = "VersionTracking.Versions";

        // The app's own version: the loaded CardManager assembly, else 1.0.0.
        public static string CurrentVersion =>
            AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "CardManager")
                ?.GetName().Version?.ToString(3) ?? "1.0.0";

        // Records the current version among the versions this install has run.
        public static void Track()
        {
            // Seen versions are kept as one preference joined by '|', e.g. 1.0.0|1.1.0; a version
            // already listed is not added again.
            var seen = Preferences.Get(Key, string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (!seen.Contains(CurrentVersion))
                Preferences.Set(Key, string.Join("|", seen.Concat(new[] { CurrentVersion })));
        }
    }

    public enum AppTheme { Unspecified, Light, Dark }

    public static class AppInfo
    {
        public static AppTheme RequestedTheme => AppTheme.Light;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340);
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
        /// <summary>
        /// Declared but never raised here, and NetworkAccess is fixed at Internet, so connectivity
        /// handlers never run.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

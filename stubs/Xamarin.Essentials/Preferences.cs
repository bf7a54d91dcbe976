// Stand-in for Xamarin.Essentials Preferences and SecureStorage: values kept in the files
// $CARDMANAGER_HOME/data/preferences and data/secure_storage (read on every call).
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string File = "preferences";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Get(string key, string defaultValue) => KeyValueFile.Get(File, key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(KeyValueFile.Get(File, key), out var v) ? v : defaultValue;

        public static int Get(string key, int defaultValue) =>
            int.TryParse(KeyValueFile.Get(File, key), NumberStyles.Integer, Inv, out var v) ? v : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            long.TryParse(KeyValueFile.Get(File, key), NumberStyles.Integer, Inv, out var v) ? DateTime.FromBinary(v) : defaultValue;

        public static void Set(string key, string value) => KeyValueFile.Set(File, key, value);
        public static void Set(string key, bool value) => KeyValueFile.Set(File, key, value.ToString(Inv));
        public static void Set(string key, int value) => KeyValueFile.Set(File, key, value.ToString(Inv));
        public static void Set(string key, DateTime value) => KeyValueFile.Set(File, key, value.ToBinary().ToString(Inv));
    }

    /// <summary>
    /// Unlike Xamarin.Essentials, which encrypts values through the platform keychain or keystore,
    /// this stub keeps them through KeyValueFile like Preferences, with no platform protection.
    /// </summary>
    public static class SecureStorage
    {
        const string File = "secure_storage";

        public static Task<string> GetAsync(string key) => Task.FromResult(KeyValueFile.Get(File, key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            KeyValueFile.Set(File, key, value);
            return Task.CompletedTask;
        }
    }
}

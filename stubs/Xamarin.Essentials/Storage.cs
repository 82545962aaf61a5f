// Stand-in for Xamarin.Essentials' Preferences and SecureStorage (the served package only throws
// here): both are kept in one JSON file, XAMARIN_ESSENTIALS_STORE or a file under the user's local
// application data, so they last across starts. This file is not encrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    static class Store
    {
        static readonly object Gate = new object();

        static string FilePath =>
            Environment.GetEnvironmentVariable("XAMARIN_ESSENTIALS_STORE") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Xamarin.Essentials", "store.json");

        static Dictionary<string, Dictionary<string, string>> Load() =>
            File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath))
                : new Dictionary<string, Dictionary<string, string>>();

        public static string Get(string section, string key)
        {
            lock (Gate)
                return Load().TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
        }

        public static void Set(string section, string key, string value)
        {
            lock (Gate)
            {
                var all = Load();
                if (!all.TryGetValue(section, out var values))
                    all[section] = values = new Dictionary<string, string>();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }
    }

    public static class Preferences
    {
        public static string Get(string key, string defaultValue) => Store.Get(nameof(Preferences), key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Store.Get(nameof(Preferences), key), out var value) ? value : defaultValue;

        public static void Set(string key, string value) => Store.Set(nameof(Preferences), key, value);

        public static void Set(string key, bool value) => Store.Set(nameof(Preferences), key, value.ToString());

        public static bool ContainsKey(string key) => Store.Get(nameof(Preferences), key) != null;

        public static void Remove(string key) => Store.Set(nameof(Preferences), key, null);
    }

    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(nameof(SecureStorage), key));

        public static Task SetAsync(string key, string value)
        {
            // A null value removes the key in this stub, whereas Xamarin.Essentials'
            // SecureStorage.SetAsync throws ArgumentNullException for it.
            Store.Set(nameof(SecureStorage), key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var had = Store.Get(nameof(SecureStorage), key) != null;
            Store.Set(nameof(SecureStorage), key, null);
            return had;
        }
    }
}

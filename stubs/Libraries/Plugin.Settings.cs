// Stand-in for the Xam.Plugins.Settings package (not served): the app's settings as a key/value
// store in a JSON file in the app's folder of the run (GALSAREL_APP_DIR, else a new temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        int GetValueOrDefault(string key, int defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        void AddOrUpdateValue(string key, int value);
        void AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    // The file store; Xamarin.Essentials' stand-in keeps its preferences here too.
    internal class FileSettings : ISettings
    {
        static readonly object locker = new object();
        static string folder;

        static string FilePath
        {
            get
            {
                // Without GALSAREL_APP_DIR, the folder is a new temp folder made once per process,
                // so settings last only for that run, unlike the package, which keeps them in the
                // platform's preferences across restarts.
                return Path.Combine(Environment.GetEnvironmentVariable("GALSAREL_APP_DIR") ?? (folder ??= Directory.CreateTempSubdirectory("galsarel").FullName), "settings.json");
            }
        }

        internal static string Get(string key)
        {
            lock (locker)
            {
                var path = FilePath;
                if (!File.Exists(path))
                    return null;
                var values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
                return values.TryGetValue(key, out var value) ? value : null;
            }
        }

        internal static void Set(string key, string value)
        {
            lock (locker)
            {
                var path = FilePath;
                var values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            var value = Get(key);
            return value == null ? defaultValue : int.Parse(value);
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key) ?? defaultValue;

        public void AddOrUpdateValue(string key, int value) => Set(key, value.ToString());

        public void AddOrUpdateValue(string key, string value) => Set(key, value);
    }
}

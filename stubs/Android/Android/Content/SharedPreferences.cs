// Stand-in for Mono.Android's SharedPreferences (ISharedPreferences, its editor) and
// Android.Preferences.PreferenceManager: the app's default preferences, kept in a JSON file in the
// app's folder of the run (shared_prefs/<package>_preferences.json). An editor's changes are written
// when it applies them; reading a value of another type fails, as on Android.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace Android.Content
{
    public interface ISharedPreferences : Runtime.IJavaObject
    {
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : Runtime.IJavaObject
    {
        void Apply();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly object locker = new object();

        static string FilePath => Path.Combine(HeadlessPlatform.AppDirectory, "shared_prefs", Application.Package + "_preferences.json");

        static Dictionary<string, JsonElement> Read()
        {
            lock (locker)
            {
                return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
            }
        }

        static bool TryGet(string key, out JsonElement value) => Read().TryGetValue(key, out value);

        public ISharedPreferencesEditor Edit() => new Editor();

        public bool GetBoolean(string key, bool defValue) => TryGet(key, out var value) ? value.GetBoolean() : defValue;

        /// <summary>
        /// Numbers carry no type here, so a value put with PutInt can be read by GetFloat, while
        /// Android throws ClassCastException.
        /// </summary>
        public float GetFloat(string key, float defValue) => TryGet(key, out var value) ? value.GetSingle() : defValue;

        public int GetInt(string key, int defValue) => TryGet(key, out var value) ? value.GetInt32() : defValue;

        public string GetString(string key, string defValue) => TryGet(key, out var value) ? value.GetString() : defValue;

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public void Apply()
            {
                lock (locker)
                {
                    var values = Read();
                    foreach (var change in changes)
                    {
                        // A null string is stored as JSON null, so GetString then gives null
                        // rather than the default, while on Android putting null removes the key.
                        values[change.Key] = JsonSerializer.SerializeToElement(change.Value);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    // Written at once on the calling thread, while Android's apply updates memory
                    // at once and writes the file in the background.
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                }
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Content.ISharedPreferences GetDefaultSharedPreferences(Content.Context context) => new Content.SharedPreferences();
    }
}

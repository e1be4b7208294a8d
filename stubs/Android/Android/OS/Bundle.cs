// Stand-in for Mono.Android's Android.OS.Bundle (saved state, analytics parameters) and
// PersistableBundle: key/value maps.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void PutString(string key, string value) => strings[key] = value;

        public string GetString(string key) => strings.TryGetValue(key, out var value) ? value : null;
    }

    public sealed class PersistableBundle : Java.Lang.Object
    {
    }
}

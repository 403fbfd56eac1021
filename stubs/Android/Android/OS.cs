// Stands in for Android.OS: Bundle (a string key/value bag) and Build.VERSION.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ICollection<string> KeySet() => _values.Keys;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => _values[key] = value;
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device runs API level 33.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33,
    }
}

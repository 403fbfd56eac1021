// Stands in for Xamarin.Essentials.Preferences and SecureStorage: both keep their values in memory
// for the life of the process.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly ConcurrentDictionary<string, string> s_values = new ConcurrentDictionary<string, string>();

        public static string Get(string key, string defaultValue) =>
            s_values.TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>Setting null removes the key.</summary>
        public static void Set(string key, string value)
        {
            if (value == null)
                Remove(key);
            else
                s_values[key] = value;
        }

        public static void Remove(string key) => s_values.TryRemove(key, out _);

        public static void Clear() => s_values.Clear();
    }

    public static class SecureStorage
    {
        private static readonly ConcurrentDictionary<string, string> s_values = new ConcurrentDictionary<string, string>();

        /// <summary>Null when the key is not stored.</summary>
        public static Task<string> GetAsync(string key) =>
            Task.FromResult(s_values.TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            s_values[key] = value;
            // The task is already complete and the value is kept as given; the library's Android
            // SecureStorage encrypts it before storing.
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => s_values.TryRemove(key, out _);

        public static void RemoveAll() => s_values.Clear();
    }
}

// Stand-in for the Xamarin.Essentials package: preferences kept in a JSON file under the local data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key/value settings kept in TrackerApp/preferences.json under LocalApplicationData, so they survive a restart.
    /// </summary>
    public static class Preferences
    {
        static readonly object sync = new object();
        static string loadedPath;
        static Dictionary<string, object> values;

        // Strings that look like dates stay strings.
        static readonly JsonSerializerSettings readSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static float Get(string key, float defaultValue) => Read(key, defaultValue);

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static void Set(string key, bool value) => Write(key, value);

        public static void Set(string key, int value) => Write(key, value);

        public static void Set(string key, float value) => Write(key, value);

        /// <summary>
        /// Stores a string; null removes the key, as on the phone.
        /// </summary>
        public static void Set(string key, string value) => Write(key, value);

        static T Read<T>(string key, T defaultValue)
        {
            lock (sync)
            {
                return Load().TryGetValue(key, out var value) && value != null
                    ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                    : defaultValue;
            }
        }

        static void Write(string key, object value)
        {
            lock (sync)
            {
                var store = Load();
                if (value == null)
                {
                    store.Remove(key);
                }
                else
                {
                    store[key] = value;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
                File.WriteAllText(loadedPath, JsonConvert.SerializeObject(store, Formatting.Indented));
            }
        }

        /// <summary>
        /// The values of the current file; the path is worked out on every call, since the data folder can move.
        /// </summary>
        static Dictionary<string, object> Load()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TrackerApp", "preferences.json");
            if (path != loadedPath)
            {
                values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path), readSettings) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
                loadedPath = path;
            }

            return values;
        }
    }
}

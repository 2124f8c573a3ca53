// Stand-in for Xamarin.Essentials.Preferences: the values are kept in PHONE_HOME/preferences.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Sync = new object();

        static string FilePath => Path.Combine(PhoneEnvironment.Home, "preferences.json");

        static JsonObject Load() =>
            File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath))?.AsObject() ?? new JsonObject() : new JsonObject();

        static T Read<T>(string key, T defaultValue)
        {
            lock (Sync)
            {
                var node = Load()[key];
                return node == null ? defaultValue : node.GetValue<T>();
            }
        }

        static void Write<T>(string key, T value)
        {
            lock (Sync)
            {
                var all = Load();
                all[key] = JsonValue.Create(value);
                File.WriteAllText(FilePath, all.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (Sync)
            {
                return Load().ContainsKey(key);
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);
        public static long Get(string key, long defaultValue) => Read(key, defaultValue);
        public static float Get(string key, float defaultValue) => Read(key, defaultValue);

        /// <summary>
        /// A null string is kept as a JSON null, so ContainsKey stays true while Get returns the
        /// default; Xamarin.Essentials removes the key instead.
        /// </summary>
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);
        public static void Set(string key, long value) => Write(key, value);
        public static void Set(string key, float value) => Write(key, value);
    }
}

// Stand-in for the Xam.Plugins.Settings package (namespaces Plugin.Settings*, not served): key/value settings kept
// as one JSON file per file name ("<name>.json", "Settings.json" without one) in the app's private folder,
// Environment.SpecialFolder.Personal (the folder the app's other files use as MyDocuments; under the phone host, which
// points HOME at its data folder, that is <data>/Documents). Every get reads the file, every set writes it.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new JsonFileSettings();
    }

    internal class JsonFileSettings : ISettings
    {
        private readonly object _lock = new object();

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, Guid value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value, fileName);

        /// <summary>
        /// Settings go to JSON files here. The package on Android keeps them in SharedPreferences,
        /// so values written there are not seen here, and the other way round.
        /// </summary>
        private static string PathOf(string fileName) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), (fileName ?? "Settings") + ".json");

        private static JObject Read(string path) => File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();

        private T Get<T>(string key, T defaultValue, string fileName)
        {
            lock (_lock)
            {
                var token = Read(PathOf(fileName))[key];
                return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
            }
        }

        private bool Set<T>(string key, T value, string fileName)
        {
            lock (_lock)
            {
                var path = PathOf(fileName);
                var settings = Read(path);
                settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                File.WriteAllText(path, settings.ToString());
                return true;
            }
        }
    }
}

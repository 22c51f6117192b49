// Stands in for UnityEngine.PlayerPrefs: keys kept in one file, PlayerPrefs.json in
// StandIn.Settings.DataFolder, written on each change. When the setting names another folder
// than the one loaded, the next call loads that folder's file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using StandIn;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        /// <summary>
        /// Every public call holds this lock, so any thread may call in, whereas Unity's
        /// PlayerPrefs throws when called off the main thread.
        /// </summary>
        static readonly object s_Lock = new object();
        static Store s_Store;
        static string s_Folder;

        static string FilePath
        {
            get { return Path.Combine(s_Folder, "PlayerPrefs.json"); }
        }

        static Store Current
        {
            get
            {
                if (s_Store == null || s_Folder != Settings.DataFolder)
                {
                    s_Folder = Settings.DataFolder;
                    s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), s_Options) : new Store();
                }
                return s_Store;
            }
        }

        /// <summary>
        /// Unity keeps changes in memory until PlayerPrefs.Save or quitting, but here every setter
        /// and DeleteAll write the whole store straight away.
        /// </summary>
        static void Write()
        {
            Directory.CreateDirectory(s_Folder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store, s_Options));
        }

        // A key holds one value of one type; setting it drops a value of another type.
        static void Drop(Store store, string key)
        {
            store.Ints.Remove(key);
            store.Floats.Remove(key);
            store.Strings.Remove(key);
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                Store store = Current;
                return store.Ints.ContainsKey(key) || store.Floats.ContainsKey(key) || store.Strings.ContainsKey(key);
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Store store = Current;
                store.Ints.Clear();
                store.Floats.Clear();
                store.Strings.Clear();
                Write();
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
                return Current.Ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock)
            {
                Store store = Current;
                Drop(store, key);
                store.Ints[key] = value;
                Write();
            }
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock)
                return Current.Floats.TryGetValue(key, out float value) ? value : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock)
            {
                Store store = Current;
                Drop(store, key);
                store.Floats[key] = value;
                Write();
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
                return Current.Strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock)
            {
                Store store = Current;
                Drop(store, key);
                store.Strings[key] = value;
                Write();
            }
        }
    }
}

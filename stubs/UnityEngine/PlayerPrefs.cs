// Stand-in for UnityEngine.PlayerPrefs: typed key/value settings kept in memory and written to
// playerprefs.json in the data folder on Save (read back by EngineLoop.Init).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    public static class PlayerPrefs {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        internal static void Load() {
            ints.Clear();
            floats.Clear();
            strings.Clear();
            if (!File.Exists(FilePath)) return;
            try {
                using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath))) {
                    JsonElement section;
                    if (doc.RootElement.TryGetProperty("int", out section)) {
                        foreach (var p in section.EnumerateObject()) ints[p.Name] = p.Value.GetInt32();
                    }
                    if (doc.RootElement.TryGetProperty("float", out section)) {
                        foreach (var p in section.EnumerateObject()) floats[p.Name] = p.Value.GetSingle();
                    }
                    if (doc.RootElement.TryGetProperty("string", out section)) {
                        foreach (var p in section.EnumerateObject()) strings[p.Name] = p.Value.GetString();
                    }
                }
            } catch (Exception e) {
                Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
            }
        }

        public static void Save() {
            var doc = new Dictionary<string, object> { { "int", ints }, { "float", floats }, { "string", strings } };
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }));
        }

        static void Forget(string key) {
            ints.Remove(key);
            floats.Remove(key);
            strings.Remove(key);
        }

        public static void SetInt(string key, int value) { Forget(key); ints[key] = value; }
        public static void SetString(string key, string value) { Forget(key); strings[key] = value ?? ""; }

        public static int GetInt(string key, int defaultValue = 0) {
            int v;
            return ints.TryGetValue(key, out v) ? v : defaultValue;
        }


        public static string GetString(string key, string defaultValue = "") {
            string v;
            return strings.TryGetValue(key, out v) ? v : defaultValue;
        }


        public static void DeleteAll() {
            ints.Clear();
            floats.Clear();
            strings.Clear();
        }
    }
}

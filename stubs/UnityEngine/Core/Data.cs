// Stand-in for Unity's PlayerPrefs (a JSON file under persistentDataPath) and Resources.Load (files copied beside the build).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity's PlayerPrefs also has GetString, SetString, HasKey, DeleteKey and DeleteAll, and none
    /// of them exist here.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string file;
        static Dictionary<string, object> D { get { if (data == null) Load(); return data; } }

        /// <summary>
        /// defaultValue is required here, while Unity's GetFloat defaults it to 0.
        /// </summary>
        public static float GetFloat(string key, float defaultValue) => D.TryGetValue(key, out var v) && v is float or int ? Convert.ToSingle(v) : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetFloat(string key, float value) => D[key] = value;
        public static void SetInt(string key, int value) => D[key] = value;

        public static void Save()
        {
            var d = D;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using var fs = File.Create(file);
            using var w = new Utf8JsonWriter(fs, new JsonWriterOptions { Indented = true });
            w.WriteStartObject();
            foreach (var kv in d)
            {
                w.WriteStartObject(kv.Key);
                if (kv.Value is int i) w.WriteNumber("int", i);
                else if (kv.Value is float f) w.WriteNumber("float", f);
                else w.WriteString("string", kv.Value?.ToString());
                w.WriteEndObject();
            }
            w.WriteEndObject();
        }

        internal static void Load()
        {
            data = new Dictionary<string, object>();
            file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (!File.Exists(file)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                foreach (var p in doc.RootElement.EnumerateObject())
                    foreach (var v in p.Value.EnumerateObject())
                        data[p.Name] = v.Name == "int" ? v.Value.GetInt32() : v.Name == "float" ? v.Value.GetSingle() : v.Value.GetString();
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> cache = new();

        public static T Load<T>(string path) where T : Object
        {
            if (cache.TryGetValue((typeof(T), path), out var hit) && hit) return (T)hit;
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
            // An abstract T gives null here. Unity loads such assets, for example a Texture, and
            // returns them as their concrete type.
            if (typeof(T).IsAbstract || !Directory.Exists(dir)) return null;
            var file = Directory.EnumerateFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file == null) return null;
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = stem;
            o.LoadResource(file);
            cache[(typeof(T), path)] = o;
            return o;
        }

        internal static void Clear() => cache.Clear();
    }
}

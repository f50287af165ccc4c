// Stand-in for the Unity engine, not the engine: PlayerPrefs, JsonUtility, Resources and
// UnityWebRequest for file:// addresses, with only the members the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Kept in PlayerPrefs.json beside the game's SaveData folder, so settings survive a restart.</summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;
        private static string FilePath => Path.GetFullPath(Path.Combine(Application.dataPath, "..", "PlayerPrefs.json"));

        private static Store S
        {
            get
            {
                if (store == null)
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return store;
            }
        }

        internal static void Unload() => store = null;

        private static void Remove(string key) { S.floats.Remove(key); S.ints.Remove(key); S.strings.Remove(key); }

        public static void SetFloat(string key, float value) { Remove(key); S.floats[key] = value; }
        public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; }
        public static void SetString(string key, string value) { Remove(key); S.strings[key] = value; }
        public static float GetFloat(string key, float defaultValue = 0f) => S.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => S.floats.ContainsKey(key) || S.ints.ContainsKey(key) || S.strings.ContainsKey(key);
        public static void DeleteKey(string key) => Remove(key);

        public static void Save()
        {
            if (store == null) return;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store, new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }));
        }
    }

    /// <summary>JSON over public and [SerializeField] fields; non-ASCII text is written as it is.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>Null or empty input gives null; fields missing from the JSON keep their initial values.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try
            {
                using var doc = JsonDocument.Parse(json);
                return (T)Read(doc.RootElement, typeof(T));
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => Serialized(f) && !f.IsInitOnly && !typeof(Object).IsAssignableFrom(f.FieldType));
        }

        /// <summary>The engine's rule for a serialized field: public and not [NonSerialized], or [SerializeField].</summary>
        internal static bool Serialized(FieldInfo f) =>
            (f.IsPublic && !f.IsNotSerialized) || f.GetCustomAttribute<SerializeField>() != null;

        private static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(IList).IsAssignableFrom(t))
            {
                w.WriteStartArray();
                if (v != null) foreach (var item in (IList)v) WriteValue(w, item, ElementType(t));
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Activator.CreateInstance(t, true));
        }

        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        private static object Read(JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t);
            if (typeof(IList).IsAssignableFrom(t))
            {
                var items = e.ValueKind == JsonValueKind.Array
                    ? e.EnumerateArray().Select(x => Read(x, ElementType(t))).ToList()
                    : new List<object>();
                if (t.IsArray)
                {
                    var array = Array.CreateInstance(t.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            object obj = Activator.CreateInstance(t, true);
            if (e.ValueKind != JsonValueKind.Object) return obj;
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out var value) && value.ValueKind != JsonValueKind.Null)
                    f.SetValue(obj, Read(value, f.FieldType));
            return obj;
        }
    }

    public static class Resources
    {
        /// <summary>Loads Assets/Resources/&lt;path&gt;.wav as an AudioClip; null when no file is there.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".wav");
            // Only an AudioClip from a .wav file can be loaded; any other type gives null, while
            // the engine's Resources.Load returns an asset of any type found at the path.
            if (typeof(T) != typeof(AudioClip) || !File.Exists(file)) return null;
            return (T)(Object)AudioClip.FromWav(Path.GetFileName(path), File.ReadAllBytes(file));
        }
    }

    /// <summary>
    /// Has no members, unlike the engine's AsyncOperation, which reports isDone and progress.
    /// </summary>
    public class AsyncOperation { }
}

namespace UnityEngine.Networking
{
    /// <summary>Reads file:// addresses; nothing here reaches a network.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The file is read at once inside this call, so result and downloadHandler are final
            // before it returns; in the engine the request stays InProgress until the operation
            // completes.
            try
            {
                var uri = new Uri(url);
                if (!uri.IsFile) throw new IOException("Cannot connect to destination host");
                downloadHandler.data = File.ReadAllBytes(uri.LocalPath);
                result = Result.Success;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is UriFormatException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        /// <summary>Releases the downloaded bytes.</summary>
        public void Dispose() => downloadHandler.data = null;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }
}

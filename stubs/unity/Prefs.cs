// Stands in for the Unity engine's PlayerPrefs (a prefs.json file in a folder the host names) and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
  public static partial class PlayerPrefs
  {
    sealed class Store
    {
      public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
      public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
      public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
    }

    static readonly JsonSerializerOptions _fileOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static Store _store = new Store();
    static string _folder;

    // Host-facing: the folder of prefs.json; null keeps the prefs in memory only.
    public static string Folder
    {
      get => _folder;
      set
      {
        _folder = value;
        string path = FilePath;
        _store = path != null && File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
      }
    }

    static string FilePath => _folder == null ? null : Path.Combine(_folder, "prefs.json");

    public static int GetInt(string key, int defaultValue = 0) => _store.ints.TryGetValue(key, out int v) ? v : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => _store.floats.TryGetValue(key, out float v) ? v : defaultValue;
    public static string GetString(string key, string defaultValue = "") => _store.strings.TryGetValue(key, out string v) ? v : defaultValue;

    public static bool HasKey(string key) => _store.ints.ContainsKey(key) || _store.floats.ContainsKey(key) || _store.strings.ContainsKey(key);

    public static void SetInt(string key, int value)
    {
      DeleteKey(key);
      _store.ints[key] = value;
      // Each set or delete writes prefs.json at once, while Unity's PlayerPrefs holds changes in
      // memory until Save is called or the application quits.
      Save();
    }

    public static void SetFloat(string key, float value)
    {
      DeleteKey(key);
      _store.floats[key] = value;
      Save();
    }

    public static void SetString(string key, string value)
    {
      DeleteKey(key);
      _store.strings[key] = value;
      Save();
    }

    public static void DeleteKey(string key)
    {
      _store.ints.Remove(key);
      _store.floats.Remove(key);
      _store.strings.Remove(key);
      Save();
    }

    public static void DeleteAll()
    {
      _store = new Store();
      Save();
    }

    public static void Save()
    {
      string path = FilePath;
      if (path == null)
        return;
      Directory.CreateDirectory(_folder);
      File.WriteAllText(path, JsonSerializer.Serialize(_store, _fileOptions));
    }
  }

  public static partial class JsonUtility
  {
    static readonly JsonSerializerOptions _options = new JsonSerializerOptions
    {
      IncludeFields = true,
      TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
    };

    static void FieldsOnly(JsonTypeInfo info)
    {
      if (info.Kind != JsonTypeInfoKind.Object)
        return;
      for (int i = info.Properties.Count - 1; i >= 0; i--)
      {
        ICustomAttributeProvider member = info.Properties[i].AttributeProvider;
        if (member is PropertyInfo || member is FieldInfo f && f.IsDefined(typeof(NonSerializedAttribute)))
          info.Properties.RemoveAt(i);
      }
      // Private fields declared on a base class are not returned by this lookup, so a base class's
      // SerializeField private fields are not written, unlike Unity's JsonUtility, which
      // serializes them.
      foreach (FieldInfo field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
      {
        if (field.GetCustomAttribute<SerializeField>() == null)
          continue;
        JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
        property.Get = field.GetValue;
        property.Set = field.SetValue;
        info.Properties.Add(property);
      }
    }

    static readonly JsonSerializerOptions _pretty = new JsonSerializerOptions(_options) { WriteIndented = true };

    public static string ToJson(object obj, bool prettyPrint = false) =>
      obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? _pretty : _options);

    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _options);
  }
}

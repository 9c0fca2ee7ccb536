// Stand-in for Unity's PlayerPrefs: a key-value store persisted as JSON in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
  public static class PlayerPrefs {
    static string loadedFrom;
    static Dictionary<string, JsonElement> values;

    static string path => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

    static Dictionary<string, JsonElement> store { get {
      if (values == null || loadedFrom != path) {
        loadedFrom = path;
        values = File.Exists(path)
          ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
          : new Dictionary<string, JsonElement>();
      }
      return values;
    } }

    static void set(string key, object value) {
      store[key] = JsonSerializer.SerializeToElement(value);
      // Writes the file on every change, while Unity keeps changes in memory until Save is called
      // or the application quits.
      Save();
    }

    public static void Save() {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, JsonSerializer.Serialize(store));
    }

    public static bool HasKey(string key) => store.ContainsKey(key);
    public static void DeleteKey(string key) { if (store.Remove(key)) Save(); }
    public static void DeleteAll() { store.Clear(); Save(); }

    public static void SetString(string key, string value) => set(key, value);
    public static void SetInt(string key, int value) => set(key, value);

    public static string GetString(string key, string defaultValue = "") =>
      store.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
    public static int GetInt(string key, int defaultValue = 0) =>
      store.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
  }
}

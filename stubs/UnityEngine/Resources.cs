// Stand-in for Unity's Resources: assets are JSON files under Resources.root (the build copies src/Resources there).
// A TextAsset is the file's text; a ScriptableObject or a prefab's component gets its serialized fields from the JSON
// (a field holding a GameObject or component becomes a child game object); missing art is a blank placeholder. A Texture2D is `{path}.png`.
// As in Unity, a UI piece (canvas, image, text) and what is made under a RectTransform get a RectTransform, whose
// fields (anchors, pivot, size) the piece's JSON may give too.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.UI;

namespace UnityEngine {
  public class TextAsset : Object {
    public readonly string text;
    public TextAsset(string text) { this.text = text; }
  }

  public class ResourceRequest {
    public readonly Object asset;
    public ResourceRequest(Object asset) { this.asset = asset; }
  }

  public static class Resources {
    /// Where the assets are: a test or the host may set it.
    public static string root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

    static string find(string path) =>
      new[] { path, path + ".json", path + ".txt" }.Select(p => Path.Combine(root, p)).FirstOrDefault(File.Exists);

    public static T Load<T>(string path) where T : Object => (T) Load(path, typeof(T));

    /// <summary>
    /// Loads at once, while Unity's ResourceRequest is an AsyncOperation that loads in the
    /// background.
    /// </summary>
    public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));

    public static Object Load(string path, Type type) {
      if (type == typeof(Texture2D)) {
        var image = Path.Combine(root, path + ".png");
        var tex = new Texture2D(1, 1) { name = Path.GetFileName(path) };
        return File.Exists(image) && tex.LoadImage(File.ReadAllBytes(image)) ? tex : null;
      }
      var file = find(path);
      if (file == null) return null;
      var text = File.ReadAllText(file);
      if (type == typeof(TextAsset)) return new TextAsset(text) { name = Path.GetFileNameWithoutExtension(path) };
      using (var doc = JsonDocument.Parse(text)) {
        if (typeof(ScriptableObject).IsAssignableFrom(type)) {
          var so = ScriptableObject.CreateInstance(type);
          so.name = Path.GetFileNameWithoutExtension(path);
          fill(so, doc.RootElement, null);
          return so;
        }
        if (typeof(Component).IsAssignableFrom(type)) {
          var go = new GameObject(Path.GetFileNameWithoutExtension(path)) { prefabAsset = true };
          go.SetActive(false);
          var c = go.AddComponent(type);
          fill(c, doc.RootElement, go.transform);
          return c;
        }
      }
      return null;
    }

    /// <summary>
    /// Does nothing here; in Unity it frees the asset's memory.
    /// </summary>
    public static void UnloadAsset(Object assetToUnload) {}

    static void fill(object o, JsonElement json, Transform parent) {
      for (var t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty(f.Name, out var v))
            f.SetValue(o, value(f.FieldType, v, parent, f.Name));
    }

    static object value(Type type, JsonElement v, Transform parent, string name) {
      if (v.ValueKind == JsonValueKind.Null) return null;
      if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
        var ui = parent is RectTransform || new[] { typeof(Canvas), typeof(Graphic), typeof(Image) }.Any(t => t.IsAssignableFrom(type));
        var go = new GameObject(name, ui ? typeof(RectTransform) : typeof(Transform));
        if (parent != null) go.transform.SetParent(parent, false);
        if (type == typeof(GameObject)) return go;
        var c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
        if (go.transform is RectTransform && c != go.transform) fill(go.transform, v, go.transform);
        fill(c, v, go.transform);
        return c;
      }
      if (type.IsArray) {
        var items = v.EnumerateArray().ToArray();
        var arr = Array.CreateInstance(type.GetElementType(), items.Length);
        for (var i = 0; i < items.Length; i++) arr.SetValue(value(type.GetElementType(), items[i], parent, name), i);
        return arr;
      }
      if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
      if (type == typeof(string) || type.IsPrimitive) return JsonSerializer.Deserialize(v.GetRawText(), type);
      // Unity's serializer needs no constructor: a class without a parameterless one starts blank.
      var obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
        ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
      fill(obj, v, parent);
      return obj;
    }
  }
}

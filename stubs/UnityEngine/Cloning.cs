// Stand-in for Unity's Instantiate: copies a game object with its children and its components' serialized
// fields (public or [SerializeField]; all but [NonSerialized] ones for engine types), pointing references
// into the copied hierarchy at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  static class Cloning {
    public static T instantiate<T>(T original, Transform parent, Action<Transform> place = null) where T : Object {
      if (original is ScriptableObject so) {
        var copy = (ScriptableObject) Activator.CreateInstance(so.GetType(), true);
        copyFields(so, copy, new Dictionary<Object, Object>());
        return (T) (Object) copy;
      }
      var go = original is Component c ? c.gameObject : (GameObject) (Object) original;
      var map = new Dictionary<Object, Object>();
      var cloneGo = cloneTree(go, map);
      foreach (var pair in map.ToList()) copyFields(pair.Key, pair.Value, map);
      cloneGo.name = go.name + "(Clone)";
      cloneGo.transform.SetParent(parent, false);
      if (place != null) place(cloneGo.transform);
      foreach (var t in cloneGo.transform.selfAndDescendants())
        foreach (var comp in t.gameObject.components.ToList()) comp.afterCreated();
      return (T) map[original];
    }

    static GameObject cloneTree(GameObject go, Dictionary<Object, Object> map) {
      var clone = new GameObject(go.name, go.transform.GetType());
      clone._activeSelf = go.activeSelf || go.prefabAsset;
      map[go] = clone;
      map[go.transform] = clone.transform;
      foreach (var c in go.components.Skip(1)) {
        var cc = (Component) Activator.CreateInstance(c.GetType(), true);
        cc.gameObject = clone;
        clone.components.Add(cc);
        map[c] = cc;
      }
      foreach (var child in go.transform.children) {
        var childClone = cloneTree(child.gameObject, map);
        childClone.transform.SetParent(clone.transform, false);
      }
      return clone;
    }

    static bool serialized(FieldInfo f) {
      if (f.IsNotSerialized || f.IsLiteral || f.IsInitOnly && f.DeclaringType.Namespace != "UnityEngine") return false;
      return f.DeclaringType.Namespace == "UnityEngine" || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
    }

    static IEnumerable<FieldInfo> fields(Type t) {
      for (; t != null && t != typeof(object); t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (serialized(f)) yield return f;
    }

    /// Serialized fields left null get what Unity's serializer gives them: "", an empty array, a new instance.
    public static void initSerialized(object o) {
      foreach (var f in fields(o.GetType())) {
        if (f.GetValue(o) != null || f.DeclaringType.Namespace == "UnityEngine") continue;
        var t = f.FieldType;
        if (t == typeof(string)) f.SetValue(o, "");
        else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
        else if (t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract) {
          var v = Activator.CreateInstance(t, true);
          initSerialized(v);
          f.SetValue(o, v);
        }
      }
    }

    static void copyFields(object from, object to, Dictionary<Object, Object> map) {
      foreach (var f in fields(from.GetType())) f.SetValue(to, copyValue(f.GetValue(from), map));
    }

    static object copyValue(object v, Dictionary<Object, Object> map) {
      if (v == null) return null;
      if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
      var type = v.GetType();
      // Delegates pass through, so the copy shares the original's; Unity's serializer skips
      // delegate fields, so a clone made by Unity does not get them.
      if (type.IsPrimitive || type.IsEnum || v is string || v is Delegate) return v;
      if (v is Array arr) {
        var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
        for (var i = 0; i < arr.Length; i++) copy.SetValue(copyValue(arr.GetValue(i), map), i);
        return copy;
      }
      if (v is IList list && type.IsGenericType) {
        var copy = (IList) Activator.CreateInstance(type);
        foreach (var e in list) copy.Add(copyValue(e, map));
        return copy;
      }
      if (type.IsSerializable || type.IsValueType) {
        var copy = type.IsValueType ? memberwiseClone.Invoke(v, null) : Activator.CreateInstance(type, true);
        copyFields(v, copy, map);
        return copy;
      }
      // Any other object, such as an instance of a class not marked [Serializable], is shared with
      // the copy by reference; Unity does not serialize such fields, so its clones never get the
      // original's object.
      return v;
    }

    static readonly MethodInfo memberwiseClone =
      typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
  }
}

/*
 * Helpers for Unity components and reflected types: fetch-or-add and optional lookup of a
 * component on a game object, a walk over a type's instance fields through all its bases, a test
 * of whether Unity would serialize a field, and a test of whether a type derives from Component.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class ComponentExts {
    public static A EnsureComponent<A>(this GameObject go) where A : Component {
      var c = go.GetComponent<A>();
      // Tests with Unity's bool conversion rather than a reference null check, so Unity's
      // null-like objects count as missing.
      return c ? c : go.AddComponent<A>();
    }

    public static Option<A> GetComponentOption<A>(this GameObject go) where A : Component => F.opt(go.GetComponent<A>());
  }

  public static class TypeExts {
    /// The instance fields of the type and of its base types.
    public static IEnumerable<FieldInfo> getAllFields(this Type type) {
      // DeclaredOnly yields each level's own fields once, and the loop ends after System.Object,
      // whose BaseType is null.
      for (var t = type; t != null; t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          yield return f;
    }

    /// Whether Unity serializes the field: public or [SerializeField], and not [NonSerialized].
    public static bool isSerializable(this FieldInfo field) =>
      !field.IsNotSerialized && !field.IsInitOnly && (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null);

    public static bool canBeUnityComponent(this Type type) => typeof(Component).IsAssignableFrom(type);
  }
}

using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class CollectionExts {
    public static B[] map<A, B>(this A[] arr, Fn<A, B> mapper) {
      var result = new B[arr.Length];
      for (var i = 0; i < arr.Length; i++) result[i] = mapper(arr[i]);
      return result;
    }

    public static bool isEmpty<A>(this ICollection<A> c) => c.Count == 0;
    public static bool nonEmpty<A>(this ICollection<A> c) => c.Count != 0;

    public static V getOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Fn<V> ifMissing) {
      if (dict.TryGetValue(key, out var v)) return v;
      v = ifMissing();
      dict[key] = v;
      return v;
    }

    public static Option<V> get<K, V>(this IReadOnlyDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;
    public static Option<V> get<K, V>(this Dictionary<K, V> dict, K key) => ((IReadOnlyDictionary<K, V>) dict).get(key);

    public static HashSet<A> toHashSet<A>(this IEnumerable<A> e) => new HashSet<A>(e);

    /// The elements, one a line (or all on one), with their type names unless `fullClasses` is off.
    public static string asDebugString<A>(this IEnumerable<A> e, bool newlines = true, bool fullClasses = true) {
      var items = new List<string>();
      foreach (var a in e) items.Add(a?.ToString() ?? "null");
      var inner = string.Join(newlines ? ",\n  " : ", ", items);
      var prefix = fullClasses ? e.GetType().Name : "";
      return newlines ? $"{prefix}[\n  {inner}\n]" : $"{prefix}[{inner}]";
    }

    /// A random element, or None when the list is empty.
    public static Option<A> random<A>(this IList<A> list) =>
      list.Count == 0 ? Option<A>.None : list[UnityEngine.Random.Range(0, list.Count)].some();

    /// Endless: every element once in random order, then again in a new order, and so on.
    public static IEnumerable<A> shuffleRepeatedly<A>(this IList<A> list, Rng rng) {
      if (list.Count == 0) yield break;
      var copy = new List<A>(list);
      while (true) {
        for (var i = copy.Count - 1; i > 0; i--) {
          var j = rng.nextIntInRange(new Data.Range(0, i), out rng);
          var tmp = copy[i]; copy[i] = copy[j]; copy[j] = tmp;
        }
        foreach (var a in copy) yield return a;
      }
    }
  }
}

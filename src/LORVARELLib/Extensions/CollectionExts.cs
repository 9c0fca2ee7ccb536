using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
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

    public static ImmutableArray<B> map<A, B>(this ImmutableArray<A> arr, Fn<A, B> mapper) => arr.Select(a => mapper(a)).ToImmutableArray();
    public static bool contains<A>(this A[] arr, A a) => Array.IndexOf(arr, a) != -1;

    /// The first element that matches.
    public static Option<A> find<A>(this IEnumerable<A> e, Fn<A, bool> predicate) {
      foreach (var a in e) if (predicate(a)) return a.some();
      return Option<A>.None;
    }

    /// The Some results of `f`.
    public static IEnumerable<B> collect<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) => e.Select(a => f(a)).flatten();
    public static IEnumerable<A> flatten<A>(this IEnumerable<IEnumerable<A>> e) => e.SelectMany(_ => _);
    public static IEnumerable<A> Yield<A>(this A a) { yield return a; }
    public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? new Option<V>(v) : Option<V>.None;
    /// Each element on its own line (the separator holds the line break).
    public static string mkStringEnumNewLines<A>(this IEnumerable<A> e, string separator, string start, string end) =>
      start + string.Join(separator, e) + end;

    public static string mkString<A>(this IEnumerable<A> e, string separator) => string.Join(separator, e);
    /// The elements for a log line.
    public static string mkStringEnum<A>(this IEnumerable<A> e, string separator = ", ") => e.mkString(separator);
  }
}

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class CollectionExts {
    /// <summary>
    /// Throws on a null array. The result has the same length and order as the input.
    /// </summary>
    public static B[] map<A, B>(this A[] arr, Fn<A, B> mapper) {
      var result = new B[arr.Length];
      for (var i = 0; i < arr.Length; i++) result[i] = mapper(arr[i]);
      return result;
    }

    public static bool isEmpty<A>(this ICollection<A> c) => c.Count == 0;
    public static bool nonEmpty<A>(this ICollection<A> c) => c.Count != 0;

    public static V getOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Fn<V> ifMissing) {
      // ifMissing runs only on a miss. Its value is then stored, so the next call with the same
      // key returns it.
      if (dict.TryGetValue(key, out var v)) return v;
      v = ifMissing();
      dict[key] = v;
      return v;
    }

    public static Option<V> get<K, V>(this IReadOnlyDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;
    /// <summary>
    /// A Dictionary implements both IDictionary and IReadOnlyDictionary, so get on it would be
    /// ambiguous between the two overloads. This overload settles the call.
    /// </summary>
    public static Option<V> get<K, V>(this Dictionary<K, V> dict, K key) => ((IReadOnlyDictionary<K, V>) dict).get(key);

    public static HashSet<A> toHashSet<A>(this IEnumerable<A> e) => new HashSet<A>(e);

    /// The greatest element, None when there is none.
    public static Option<A> max<A>(this IEnumerable<A> e, IComparer<A> comparer) {
      var result = Option<A>.None;
      // Only a strictly greater element replaces the current result, so on a tie the first
      // greatest element wins.
      foreach (var a in e) if (result.isNone || comparer.Compare(a, result.get) > 0) result = a.some();
      return result;
    }

    /// Builds the array without copying when the builder is full.
    public static ImmutableArray<A> MoveToImmutableSafe<A>(this ImmutableArray<A>.Builder b) =>
      b.Count == b.Capacity ? b.MoveToImmutable() : b.ToImmutable();

    /// The value's own ToString (collections have their own form).
    public static string asDebugString(this object o) => o == null ? "null" : o.ToString();

    /// The elements, one a line (or all on one), after the collection's type name unless `fullClasses` is off.
    public static string asDebugString<A>(this IEnumerable<A> e, bool newlines = true, bool fullClasses = true) {
      var items = new List<string>();
      // Null elements are written as "null".
      foreach (var a in e) items.Add(a?.ToString() ?? "null");
      var inner = string.Join(newlines ? ",\n  " : ", ", items);
      // This is the runtime type's short name, so a List<int> shows as "List`1".
      var prefix = fullClasses ? e.GetType().Name : "";
      // For example, [1, 2] with newlines and fullClasses both off gives "[1, 2]".
      return newlines ? $"{prefix}[\n  {inner}\n]" : $"{prefix}[{inner}]";
    }

    /// A random element, or None when the list is empty.
    public static Option<A> random<A>(this IList<A> list) =>
      list.Count == 0 ? Option<A>.None : list[UnityEngine.Random.Range(0, list.Count)].some();

    /// Endless: every element once in random order, then again in a new order, and so on.
    public static IEnumerable<A> shuffleRepeatedly<A>(this IList<A> list, Rng rng) {
      // Without this check, an empty list would loop forever without yielding anything.
      if (list.Count == 0) yield break;
      // Shuffles a copy so the caller's list keeps its order.
      var copy = new List<A>(list);
      while (true) {
        // Fisher–Yates shuffle from the last index down. Each pass starts from the order the
        // previous pass left behind.
        for (var i = copy.Count - 1; i > 0; i--) {
          // The next generator state comes back through `out` and replaces rng, so every draw
          // advances it.
          var j = rng.nextIntInRange(new Data.Range(0, i), out rng);
          var tmp = copy[i]; copy[i] = copy[j]; copy[j] = tmp;
        }
        foreach (var a in copy) yield return a;
      }
    }

    /// <summary>
    /// Compares with the default equality comparer. IndexOf gives -1 when the element is absent.
    /// </summary>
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


    public static ImmutableArray<B> map<A, B>(this ImmutableArray<A> arr, Fn<A, B> mapper) {
      var builder = ImmutableArray.CreateBuilder<B>(arr.Length);
      foreach (var a in arr) builder.Add(mapper(a));
      // Capacity was set to arr.Length and one element was added per item. Count therefore equals
      // Capacity, as MoveToImmutable requires.
      return builder.MoveToImmutable();
    }

    // Chaining adds: each returns the collection it was given.
    public static C addAnd<C, A>(this C c, A a) where C : ICollection<A> {
      c.Add(a);
      return c;
    }

    public static C addOptAnd<C, A>(this C c, Option<A> a) where C : ICollection<A> {
      foreach (var value in a) c.Add(value);
      return c;
    }

    public static C addRangeAnd<C, A>(this C c, IEnumerable<A> elements) where C : ICollection<A> {
      foreach (var a in elements) c.Add(a);
      return c;
    }

    public static IDictionary<K, V> addAnd<K, V>(this IDictionary<K, V> dict, K key, V value) {
      // Add, not the indexer: a key that is already present throws instead of being overwritten.
      dict.Add(key, value);
      return dict;
    }

    public static IDictionary<K, V> addOptAnd<K, V>(this IDictionary<K, V> dict, K key, Option<V> value) {
      // None adds nothing.
      foreach (var v in value) dict.Add(key, v);
      return dict;
    }

    /// <summary>
    /// string.Join writes each element's ToString, with a null element written as empty.
    /// </summary>
    public static string mkString<A>(this IEnumerable<A> e, string separator, string start = "", string end = "") =>
      start + string.Join(separator, e) + end;

    public static string mkStringEnum<A>(
      this IEnumerable<A> e, string separator = ", ", string start = "[", string end = "]"
    ) => e.mkString(separator, start, end);
  }
}

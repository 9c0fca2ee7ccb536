/*
 * Keeps two dictionaries in step so that a pair can be found from either side. Add checks the
 * right side first and then adds left before right, so a repeated right value or a repeated left
 * value throws before either dictionary changes.
 */
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Collection {
  /// A one-to-one map, looked up from either side.
  public class BiMap<A, B> : IEnumerable<KeyValuePair<A, B>> {
    readonly Dictionary<A, B> forward = new Dictionary<A, B>();
    readonly Dictionary<B, A> backward = new Dictionary<B, A>();

    public void Add(A a, B b) {
      if (backward.ContainsKey(b)) throw new System.ArgumentException($"{b} is already mapped", nameof(b));
      forward.Add(a, b);
      backward.Add(b, a);
    }

    public B this[A a] => forward[a];

    /// The left side that `b` belongs to.
    public Option<A> get(B b) => backward.TryGetValue(b, out var a) ? a.some() : Option<A>.None;

    public IEnumerator<KeyValuePair<A, B>> GetEnumerator() => forward.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

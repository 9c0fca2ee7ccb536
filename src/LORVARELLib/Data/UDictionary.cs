using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  /// A dictionary that the inspector edits and Unity serializes.
  [Serializable]
  public class UDictionary<K, V> : Dictionary<K, V> {
    public Option<V> get(K key) => TryGetValue(key, out var v) ? v.some() : Option<V>.None;
  }
}

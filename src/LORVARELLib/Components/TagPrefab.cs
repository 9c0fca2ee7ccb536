using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components {
  /// A prefab, set in the inspector, whose root holds the component A.
  [Serializable]
  public class TagPrefab<A> where A : Component {
    [SerializeField] A _prefab;

    public A prefab => _prefab;
    public A instantiate() => UnityEngine.Object.Instantiate(_prefab);
  }
}

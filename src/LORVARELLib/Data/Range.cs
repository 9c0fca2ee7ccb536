/*
 * An inclusive integer range and a float range, kept in private serialized fields so Unity can
 * save them while code only reads them; FRange.random draws from Unity's shared random state.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  /// Inclusive integer range.
  [Serializable]
  public struct Range {
    [SerializeField] int _from, _to;
    public Range(int from, int to) { _from = from; _to = to; }
    public int from => _from;
    public int to => _to;
    public override string ToString() => $"({from} to {to})";
  }

  /// Float range.
  [Serializable]
  public struct FRange {
    [SerializeField] float _from, _to;
    public FRange(float from, float to) { _from = from; _to = to; }
    public float from => _from;
    public float to => _to;
    public float random => UnityEngine.Random.Range(_from, _to);
    public override string ToString() => $"({from} to {to})";
  }
}

using System;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components {
  /// An Rng set in the inspector: from a seed when one is given, else from the clock.
  [Serializable]
  public class RngOption {
    [SerializeField] bool useSeed;
    [SerializeField] ulong seed;
    [NonSerialized] public Rng __rng;

    public Rng rng => __rng.isInitialized ? __rng : useSeed ? new Rng(seed) : Rng.now;
  }
}

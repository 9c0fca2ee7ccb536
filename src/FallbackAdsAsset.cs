/*
 * Base ScriptableObject holding a serialized list of fallback ads, exposed read-only as a
 * sequence.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FallbackAds.scriptable_objects {
  public abstract class FallbackAdsAsset : ScriptableObject {
    [NotNull] [SerializeField] protected FallbackAd[] _ads;
    public IEnumerable<FallbackAd> ads => _ads;
  }
}

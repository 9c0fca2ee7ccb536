/*
 * Asset type for the fallback interstitial list; its paths all derive from the name
 * FallbackInterstitials, and create copies the given ads into a new in-memory instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FallbackAds.scriptable_objects {
  public class FallbackInterstitials : FallbackAdsAsset {
    public static readonly FallbackAdPaths fallbackAdPaths = new FallbackAdPaths("FallbackInterstitials");

    public static FallbackInterstitials create(IEnumerable<FallbackAd> interstitials) {
      var instance = CreateInstance<FallbackInterstitials>();
      instance._ads = interstitials.ToArray();
      return instance;
    }
  }
}

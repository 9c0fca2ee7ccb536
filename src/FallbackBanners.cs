/*
 * Asset type for the fallback banner list; its paths all derive from the name FallbackBanners, and
 * create copies the given banners into a new in-memory instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FallbackAds.scriptable_objects {
  public class FallbackBanners : FallbackAdsAsset {
    public static readonly FallbackAdPaths fallbackAdPaths = new FallbackAdPaths("FallbackBanners");

    public static FallbackBanners create(IEnumerable<FallbackAd> banners) {
      var instance = CreateInstance<FallbackBanners>();
      instance._ads = banners.ToArray();
      return instance;
    }
  }
}

/*
 * Loads a fallback ads asset from Resources, keeps only ads whose app is not installed on the
 * device, and builds a controller from them. It returns None when the asset is missing or every
 * listed app is already installed, so create only ever receives a non-empty list. Each stage runs
 * inside its own timing frame scope.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FallbackAds.controllers {
  public static class FallbackAdsController {
    public static Option<Controller> loadAndCreate<Controller, AdsAsset>(
      ITiming timing, 
      PathStr adsAssetPath, 
      Fn<NonEmpty<ImmutableList<FallbackAd>>, Controller> create
    ) where AdsAsset : scriptable_objects.FallbackAdsAsset {
      AdsAsset adsAsset;
      using (timing.frameScope("load")) {
        adsAsset = Resources.Load<AdsAsset>(adsAssetPath.unityPath);
        // Unity's object truth test fails for a missing asset, so the load counts as absent;
        // returning inside the using block still closes the scope.
        if (!adsAsset) return Option<Controller>.None;
      }

      IPlatformPackageManager packageManager;
      using (timing.frameScope("packageManager")) {
        packageManager = PlatformPackageManager.packageManager;
      }

      NonEmpty<ImmutableList<FallbackAd>> notInstalledGameAds;
      using (timing.frameScope("notInstalledGameAds")) {
        var option = 
          adsAsset
          .ads
          .Where(ad => !packageManager.hasAppInstalled(ad.appIdentifier))
          .ToImmutableList()
          .toNonEmpty();
        
        if (option.isNone) return Option<Controller>.None;
        notInstalledGameAds = option.__unsafeGetValue;
      }
      using (timing.frameScope("create")) {
        return create(notInstalledGameAds).some();
      }
    }
  }
}

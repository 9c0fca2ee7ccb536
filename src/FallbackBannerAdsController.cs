/*
 * Builds a banner controller that rotates through fallback banners for apps not yet installed, and
 * adds debug console commands to show and hide it. createFromResources forces the lazy view only
 * after loadAndCreate finds ads to use. Each time the underlying banner controller asks for an ad,
 * the loader picks the next ad in a persisted rotation, loads its texture and pairs it with a
 * click URL tagged as a banner.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.FallbackAds.controllers {
  public class FallbackBannerAdsController {
    readonly LORVARELAdNetBannerController controller;

    [PublicAPI] public static Option<FallbackBannerAdsController> createFromResources(
      ITiming timing, LazyVal<LORVARELAdNetBannerAdView> view
    ) => FallbackAdsController.loadAndCreate<FallbackBannerAdsController, scriptable_objects.FallbackBanners>(
      timing, scriptable_objects.FallbackBanners.fallbackAdPaths.runtimeResourcesAssetPath,
      ads => new FallbackBannerAdsController(view.strict, ads)
    );
    
    [PublicAPI]
    public static void registerToDConsole(DConsole dc, LazyVal<Option<BannerShowHideFns>> lazyFns) {
      var reg = dc.registrarFor("FallbackAdsController");
      reg.register(
        "Display fallback banner",
        () => lazyFns.strict.fold(
          "No Fallback Ads",
          fns => fns.show().ToString()
        )
      );
      reg.register(
        "Hide fallback banner",
        () => lazyFns.strict.fold(
          "No Fallback Ads",
          fns => {
            fns.hide();
            return "Hidden";
          }
        )
      );
    }

    public BannerShowHideFns bannerShowHideFn => controller.bannerShowHideFn;

    FallbackBannerAdsController(
      LORVARELAdNetBannerAdView view, NonEmpty<ImmutableList<FallbackAd>> ads
    ) {
      // The rotation index is stored under this class's name, so banner and interstitial rotations
      // advance separately.
      var lastShownAdIdx = Utils.createLastShownAdIndexPreference(nameof(FallbackBannerAdsController));
      controller = new LORVARELAdNetBannerController(view);
      controller.setAds(new LORVARELAdNetBannerController.Ad.Loader(() => {
        var ad = Utils.nextAd(ads, lastShownAdIdx);
        return
          ad
            .load()
            .map(either => {
              Fn<ErrorMsg, LogEntry> toLogEntry = err => err.toLogEntry();
              return either.map(toLogEntry, texture => {
                // Pairs the texture with Resources.UnloadAsset as its dispose action, so releasing
                // the ad is what unloads the texture.
                var disposableTexture = 
                  Smooth.Dispose.Disposable<UnityEngine.Texture2D>
                  .Borrow(texture, UnityEngine.Resources.UnloadAsset);
                return new LORVARELAdNetBannerController.Ad(disposableTexture, Utils.referrerUrl(ad.link, FallbackAdType.Banner));
              });
            });
      }));
    }
  }
}

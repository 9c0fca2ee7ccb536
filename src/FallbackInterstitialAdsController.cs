/*
 * Wraps an interstitial display controller in a show function that presents one fallback
 * interstitial at a time, chosen by a persisted rotation over ads for apps not yet installed. The
 * show function loads the texture, starts the display, reports shown and clicked events to
 * analytics while forwarding every event to the caller, then unloads the texture when the display
 * finishes. The _isDisplaying flag is shared across calls and cleared on load failure or display
 * completion.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using AdEvent = com.beltelor.LORVARELGame.AdNetworks.AdEvent;
using JetBrains.Annotations;
using LORVARELAnalytics = com.beltelor.LORVARELGame.Analytics.LORVARELAnalytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;

namespace com.beltelor.LORVARELGame.FallbackAds.controllers {
  public class FallbackInterstitialAdsController {
    public readonly ShowInterstitialFn interstitialFn;
    bool _isDisplaying;

    [PublicAPI] public static Option<FallbackInterstitialAdsController> createFromResources(
      ITiming timing, LORVARELAnalytics analytics, LazyVal<LORVARELAdNetInterstitialController> underlying
    ) => 
      FallbackAdsController.loadAndCreate<FallbackInterstitialAdsController, scriptable_objects.FallbackInterstitials>(
        timing, scriptable_objects.FallbackInterstitials.fallbackAdPaths.runtimeResourcesAssetPath,
        ads => new FallbackInterstitialAdsController(underlying.strict, analytics, ads)
      );

    [PublicAPI] public static void registerToDConsole(
      DConsole dc, LazyVal<Option<ShowInterstitialFn>> lazyinterstitialFn
    ) {
      var reg = dc.registrarFor("FallbackAdsController");
      reg.register(
        "Display fallback interstitial",
        () => lazyinterstitialFn.strict.fold(
          "No fallback ads",
          fn => fn(evt => Log.d.debug($"fallback interstitial: {evt}")).ToString()
        )
      );
    }

    FallbackInterstitialAdsController(
      LORVARELAdNetInterstitialController underlying, LORVARELAnalytics analytics, NonEmpty<ImmutableList<FallbackAd>> interstitials
    ) {
      var lastShownAdIdx = Utils.createLastShownAdIndexPreference(nameof(FallbackInterstitialAdsController));
      interstitialFn = report => {
        // While an interstitial is loading or on screen, further calls show nothing but still
        // report success.
        if (!_isDisplaying) {
          _isDisplaying = true;
          var ad = Utils.nextAd(interstitials, lastShownAdIdx);
          ad.load()
            .onComplete(
              either => either.voidFold(
                err => {
                  Log.d.error($"Error loading fallback interstitial for {ad.appIdentifier}: {err}");
                  // Clearing the flag on failure lets the next call try the following ad in the
                  // rotation.
                  _isDisplaying = false;
                },
                texture => underlying.startDisplayImage(
                  evt => {
                    foreach (var kind in toKind(evt)) {
                      analytics.report(
                        new AE_LORVARELAds_FallbackInterstitial(
                          kind, ad.appIdentifier
                        )
                      );
                    }
                    report(evt);
                  }, texture, 
                  Utils.referrerUrl(ad.link, FallbackAdType.Interstitial)
                ).onComplete(_ => {
                  // The texture is unloaded and the flag cleared only after the display's future
                  // completes, so the asset stays loaded while shown.
                  Resources.UnloadAsset(texture);
                  _isDisplaying = false;
                })
              )
            );
        }
        // Success is returned immediately, before the texture has loaded and even when the call
        // was skipped, so it does not mean the ad appeared.
        return AdShowResult.success;
      };
    }

    /// <summary>
    /// Only Shown and Clicked map to analytics kinds; every other event gives None, so the loop in
    /// the show function reports nothing for it.
    /// </summary>
    internal static Option<AE_LORVARELAds_FallbackInterstitial.Kind> toKind(AdEvent evt) {
      switch (evt) {
        case AdEvent.Shown: return AE_LORVARELAds_FallbackInterstitial.Kind.Shown.some();
        case AdEvent.Clicked: return AE_LORVARELAds_FallbackInterstitial.Kind.Clicked.some();
      }
      return Option<AE_LORVARELAds_FallbackInterstitial.Kind>.None;
    }

    public bool isDisplaying => _isDisplaying;
  }
}

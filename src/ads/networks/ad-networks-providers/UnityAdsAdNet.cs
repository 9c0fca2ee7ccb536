/*
 * Connects the game's ad layer to the Unity Ads SDK on Android and iOS. The initializer records
 * GDPR consent, starts the SDK with the configured game id and hooks SDK probes into the debug
 * console. It then wraps the config as FactoryData for the setup steps. Each ad slot does not
 * start loads itself; it polls its placement's state every five seconds and turns those readings
 * into cache results. Readiness checks ask the SDK directly, and a rewarded show resolves to
 * whether the viewer finished.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.Advertisements;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class UnityAdsAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.UnityAds;

    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<FactoryData>(
      NETWORK, new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer }, initializer: initData => {
        var cfg = initData.cfg.unityAds;
        // Consent comes from the player's data-collection targeting choice and is written before
        // Initialize, so it is already set when the SDK starts.
        var consent = initData.deps.targetingData.dataCollection.allowed();
        setGDPRConsent(consent);
        Advertisement.Initialize(cfg.gameId);

        // The handler registers the debug entries under the network's name each time the console
        // is shown, and each entry queries the SDK live when used.
        DConsole.instance.onShow += dc => {
          var reg = dc.registrarFor(AdNetwork.UnityAds.ToString());
          reg.register(
            "Interstitial Ready?",
            () => Advertisement.IsReady(cfg.zoneId)
          );
          reg.register(
            "Interstitial state",
            () => Advertisement.GetPlacementState(cfg.zoneId)
          );
          reg.register(
            "Show Interstitial",
            () => Advertisement.Show(cfg.zoneId, interstitialShowOptions)
          );
          reg.register(
            "Incentivized Ready?",
            () => Advertisement.IsReady(cfg.incZoneId)
          );
          reg.register(
            "Incentivized state",
            () => Advertisement.GetPlacementState(cfg.incZoneId)
          );
          reg.register(
            "Show Incentivized", 
            () =>
              Advertisement.Show(
                cfg.incZoneId,
                new ShowOptions {
                  resultCallback = r => log(
                    AdNetwork.UnityAds, "Incentivized result", r
                  )
                }
              )
          );
        };
        return createData(new FactoryData(cfg));
      }, setupInterstitials: data => {
        var cfg = data.cfg;
        // beginCaching is empty for both slots; load progress reaches the caller only through the
        // polled cacheResults observable.
        return interstitialFns(
          NETWORK,
          beginCaching: () => {
            // do nothing
          },
          showInterstitialSimple: report => {
            Advertisement.Show(cfg.zoneId, interstitialShowOptions);
          },
          cacheResults: initStateChecker(() => Advertisement.GetPlacementState(cfg.zoneId), "interstitial"),
          checkIfHasAdNowFn: F.some<CheckIfHasAdNow>(() => Advertisement.IsReady(cfg.zoneId))
        );
      }, setupRewarded: data => {
        var cfg = data.cfg;
        return rewardedFns(
          NETWORK,
          beginCaching: () => {
            // do nothing
          },
          createShowRewarded: () => Future<bool>.async(p => {
            // Each show gets a fresh ShowOptions whose callback completes this call's future,
            // rather than using the shared interstitial options.
            Advertisement.Show(cfg.incZoneId, new ShowOptions {
              resultCallback = result => {
                log(AdNetwork.UnityAds, "Incentivized result", result);
                // Only ShowResult.Finished counts as rewarded; Skipped or Failed completes the
                // future with false.
                p.tryComplete(result == ShowResult.Finished);
              }
            });
          }),
          cacheResults: initStateChecker(() => Advertisement.GetPlacementState(cfg.incZoneId), "incentivized"),
          checkIfHasAdNowFn: F.some<CheckIfHasAdNow>(() => Advertisement.IsReady(cfg.incZoneId))
        );
      }
    );

    /// <summary>
    /// Shared by the interstitial show and the debug console entry; its callback only logs the
    /// outcome.
    /// </summary>
    static readonly ShowOptions interstitialShowOptions = new ShowOptions {
      resultCallback = result => log(
        AdNetwork.UnityAds, "Interstitial Result", result
      )
    };

    /// <summary>
    /// On Android, consent goes through a Java binding with the application context. Every other
    /// platform writes a "gdpr" MetaData entry whose "consent" key holds the string "true" or
    /// "false".
    /// </summary>
    static void setGDPRConsent(bool consent) {
      if (Application.platform == RuntimePlatform.Android)
        MetaDataBinding.setGDPRConsent(AndroidActivity.appContext, consent);
      else {
        var gdpr = new MetaData("gdpr");
        gdpr.Set("consent", consent ? "true" : "false");
        Advertisement.SetMetaData(gdpr);
      }
    }

    static class MetaDataBinding {
      public static void setGDPRConsent(Context context, bool consent) {
        jc.CallStatic("setGDPRConsent", context.java, consent);
      }

      /// <summary>
      /// Created only outside the editor; in the editor the field stays null.
      /// </summary>
      static AndroidJavaClass jc =
        Application.isEditor ? null : new AndroidJavaClass("com.generated.unityads.MetaDataBinding");
    }

    /// <summary>
    /// Immutable holder for the Unity Ads config, passed from the initializer to both setup steps;
    /// equality and hashing defer entirely to cfg.
    /// </summary>
    readonly struct FactoryData : IEquatable<FactoryData> {
      public readonly UnityAdsCfg cfg;

      public FactoryData(UnityAdsCfg cfg) {
        this.cfg = cfg;
      }

      public override string ToString() => $"{nameof(FactoryData)}({nameof(cfg)}: {cfg})";
      public override int GetHashCode() => unchecked(cfg.GetHashCode());

      public bool Equals(FactoryData other) => cfg.Equals(other.cfg);

      /// <summary>
      /// Rejects null and other types before unboxing, so comparing with an unrelated object yields
      /// false instead of throwing.
      /// </summary>
      public override bool Equals(object obj) => 
        !ReferenceEquals(null, obj) && obj is FactoryData && Equals((FactoryData) obj);

      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }

    /// <summary>
    /// Builds a cache-result stream for one placement from periodic state polls; type only labels
    /// the log lines.
    /// </summary>
    static LORVARELLib.Reactive.IObservable<CacheResult> initStateChecker(
      Fn<PlacementState> checkState, string type
    ) {
      var adState = new Subject<PlacementState>();
      var result =
        adState
          .changedValues()
          .collect(
            (PlacementState state) => {
              if (LORVARELGame.adNetworkLogging.value)
                log(AdNetwork.UnityAds, $"{type} state changed", state);
              // Ready maps to Ad, NotAvailable and Disabled map to Fail, and NoFill maps to
              // NoFill. Waiting yields None and produces no cache result, so the polls Waiting
              // then Ready emit just one Ad. Any state not listed throws.
              switch (state) {
                case PlacementState.Ready: return CacheResult.Ad.some();
                case PlacementState.NotAvailable: 
                case PlacementState.Disabled: return CacheResult.Fail.some();
                case PlacementState.Waiting: return Option<CacheResult>.None;
                case PlacementState.NoFill: return CacheResult.NoFill.some();
                default:
                  throw new ArgumentOutOfRangeException(nameof(state), state, null);
              }
            }
          );
      // Polling starts as soon as this method runs, not when the result is subscribed to, and
      // pushes the current placement state every five seconds.
      ASync.EveryXSeconds(5f, () => {
        adState.push(checkState());
        return true;
      });
      return result;
    }
  }
}

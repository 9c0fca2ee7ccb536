/*
 * Adapts ad SDKs whose ad objects share one shape: load and show calls, plus loaded,
 * failed-to-load, opened, closed and finished events. SdkAdNet turns such an object into banner,
 * interstitial or rewarded functions. Each network class builds a factory from its network id, the
 * platforms it runs on, an init that starts the SDK from the config, and the setups for the ad
 * types it serves.
 */
using System;
using System.Linq;
using AdSdks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// The adapters of the networks whose SDKs hand out ad objects that load, show and report alike.
  abstract class SdkAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// For networks that run on both Android and iOS.
    /// </summary>
    protected static readonly RuntimePlatform[] mobile = { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer };

    /// <summary>
    /// Each call adds new handlers to the ad, so each ad object is wrapped once; these results
    /// never include Expired.
    /// </summary>
    static LORVARELLib.Reactive.IObservable<CacheResult> cacheResults(SdkAd ad) {
      var results = new Subject<CacheResult>();
      ad.loaded += () => results.push(CacheResult.Ad);
      // The SDK's flag separates no fill from other failures, and the two are reported differently
      // downstream.
      ad.failedToLoad += noFill => results.push(noFill ? CacheResult.NoFill : CacheResult.Fail);
      return results;
    }

    protected static BannerFns banner(AdNetwork network, SdkAd ad) =>
      bannerFns(network, ad.load, ad.showBanner, ad.hideBanner, cacheResults(ad), Option<CheckIfHasAdNow>.None);

    protected static InterstitialFns interstitial(AdNetwork network, SdkAd ad) {
      // Opened and closed events go to the listeners that the current show subscribes.
      var events = new SingleSubscriberAdEventListeners();
      ad.opened += events.shown;
      ad.closed += events.closed;
      return interstitialFns(network, ad.load, report => {
        events.subscribe(report);
        ad.show();
      }, cacheResults(ad), F.some<CheckIfHasAdNow>(() => ad.isLoaded));
    }

    protected static RewardedFns rewarded(AdNetwork network, SdkAd ad) =>
      rewardedFns(network, ad.load, () => Future<bool>.async((p, f) => {
        Action<bool> onFinished = watched => p.tryComplete(watched);
        Action onClosed = () => p.tryComplete(false);
        ad.finished += onFinished;
        ad.closed += onClosed;
        // Both handlers come off after completion, so the next show of the same ad object starts
        // clean.
        f.onComplete(_ => {
          ad.finished -= onFinished;
          ad.closed -= onClosed;
        });
        ad.show();
      }), cacheResults(ad), F.some<CheckIfHasAdNow>(() => ad.isLoaded));
  }

  class SupersonicAdNet : SdkAdNet {
    /// <summary>
    /// Init starts the SDK with the app key; interstitials and rewarded videos come from placements
    /// named in the config.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<SupersonicCfg>(
      AdNetwork.Supersonic, mobile,
      initData => {
        var cfg = initData.cfg.supersonic;
        SupersonicSDK.Supersonic.init(cfg.appKey);
        return createData(cfg);
      },
      setupInterstitials: cfg => interstitial(AdNetwork.Supersonic, SupersonicSDK.Supersonic.interstitial(cfg.videoName)),
      setupRewarded: cfg => rewarded(AdNetwork.Supersonic, SupersonicSDK.Supersonic.rewardedVideo(cfg.incentivizedName))
    );
  }

  class AmazonAdNet : SdkAdNet {
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<AmazonCfg>(
      AdNetwork.Amazon, new[] { RuntimePlatform.Android },
      initData => {
        var cfg = initData.cfg.amazon;
        AmazonMobileAds.AmazonAds.setApplicationKey(cfg.appKey);
        return createData(cfg);
      },
      (cfg, type) => banner(AdNetwork.Amazon, AmazonMobileAds.AmazonAds.banner(type == BannerCfg.Type.Top, cfg.bannerSize.ToString()))
    );
  }

  class ChartboostAdNet : SdkAdNet {
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<ChartboostCfg>(
      AdNetwork.Chartboost, mobile,
      initData => {
        var cfg = initData.cfg.chartboost;
        ChartboostSDK.Chartboost.init(cfg.appId, cfg.appSignature);
        return createData(cfg);
      },
      setupInterstitials: cfg => interstitial(AdNetwork.Chartboost, ChartboostSDK.Chartboost.interstitial("Default")),
      setupRewarded: cfg => rewarded(AdNetwork.Chartboost, ChartboostSDK.Chartboost.rewardedVideo("Default")),
      setupOfferwall: (cfg, report) => {
        var moreApps = ChartboostSDK.Chartboost.moreApps("Default");
        report(AdNetwork.Chartboost, AdFetchReportState.Start);
        moreApps.loaded += () => report(AdNetwork.Chartboost, AdFetchReportState.Done);
        moreApps.failedToLoad += noFill =>
          report(AdNetwork.Chartboost, noFill ? AdFetchReportState.NoFill : AdFetchReportState.Fail);
        // Reloading on every close keeps an ad loading for the next show.
        moreApps.closed += moreApps.load;
        moreApps.load();
        // isReady turns true on load and false on open, so the offerwall reads as unavailable from
        // a show until the next load.
        var isReady = RxRef.a(false);
        moreApps.loaded += () => isReady.value = true;
        moreApps.opened += () => isReady.value = false;
        return new LorvarelOfferwall(
          new GameHandledOfferwallFns(AdNetwork.Chartboost, isReady, moreApps.show), cfg.moreExpensiveThanBanner
        );
      }
    );
  }

  class OGuryAdNet : SdkAdNet {
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<Unit>(
      AdNetwork.OGury, new[] { RuntimePlatform.Android },
      initData => {
        OGurySDK.OGury.start();
        return createData(F.unit);
      },
      setupInterstitials: _ => interstitial(AdNetwork.OGury, OGurySDK.OGury.interstitial),
      needsUserConsent: true
    );
  }

  class SuperAwesomeAdNet : SdkAdNet {
    /// The SDK started with the tier's settings (banners and interstitials, and the video ads, share it).
    internal static Fn<AdNetworkProvider.FactoryInitData, AdNetworkProvider.Factory<SuperAwesomeCfg>.InitializerResult> init(
      Fn<LORVARELConfig, SuperAwesomeCfg> getCfg
    ) => initData => {
      // The `getCfg` selector lets several network ids each start the SDK from their own config
      // entry.
      var cfg = getCfg(initData.cfg);
      SuperAwesomeSDK.SuperAwesome.init(cfg.parentalGateEnabled);
      return createData(cfg);
    };

    public static AdNetworkProvider.IFactory factory(AdNetwork network, Fn<LORVARELConfig, SuperAwesomeCfg> getCfg) =>
      new AdNetworkProvider.Factory<SuperAwesomeCfg>(
        network, mobile, init(getCfg),
        (cfg, type) => banner(network, SuperAwesomeSDK.SuperAwesome.banner(cfg.banners.First()._1.id, type == BannerCfg.Type.Top)),
        setupInterstitials: cfg => interstitial(network, SuperAwesomeSDK.SuperAwesome.interstitial(cfg.interstitialId.id))
      );
  }

  class SuperAwesomeVideoAdNet : SdkAdNet {
    /// <summary>
    /// Reuses SuperAwesomeAdNet.init so the SDK starts the same way; both interstitials and
    /// rewarded ads are video ads with their own ids.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(AdNetwork network, Fn<LORVARELConfig, SuperAwesomeCfg> getCfg) =>
      new AdNetworkProvider.Factory<SuperAwesomeCfg>(
        network, mobile, SuperAwesomeAdNet.init(getCfg),
        setupInterstitials: cfg => interstitial(network, SuperAwesomeSDK.SuperAwesome.video(cfg.videoId.id)),
        setupRewarded: cfg => rewarded(network, SuperAwesomeSDK.SuperAwesome.video(cfg.rewardedId.id))
      );
  }

  class AerservAdNet : SdkAdNet {
    public static AdNetworkProvider.IFactory factory(AdNetwork network, Fn<LORVARELConfig, AerservCfg> getCfg) =>
      new AdNetworkProvider.Factory<AerservCfg>(
        network, mobile,
        initData => {
          var cfg = getCfg(initData.cfg);
          // The SDK is handed all three placement ids when it starts.
          AerservSDK.Aerserv.init(new[] { cfg.bannerPlacementId, cfg.interstitialPlacementId, cfg.rewardedPlacementId });
          return createData(cfg);
        },
        (cfg, type) => banner(network, AerservSDK.Aerserv.banner(cfg.bannerPlacementId, type == BannerCfg.Type.Top)),
        cfg => interstitial(network, AerservSDK.Aerserv.interstitial(cfg.interstitialPlacementId)),
        cfg => rewarded(network, AerservSDK.Aerserv.interstitial(cfg.rewardedPlacementId))
      );
  }

  class MobvistaAdNet : SdkAdNet {
    static AdNetworkProvider.IFactory create(
      AdNetwork network, Fn<MobvistaCfg, string> interstitialId, Fn<MobvistaCfg, string> rewardedId
    ) => new AdNetworkProvider.Factory<MobvistaCfg>(
      network, mobile,
      initData => {
        var cfg = initData.cfg.mobvista;
        MobvistaSDK.Mobvista.init(cfg.appId, cfg.apiKey);
        return createData(cfg);
      },
      setupInterstitials: cfg => interstitial(network, MobvistaSDK.Mobvista.interstitial(interstitialId(cfg))),
      setupRewarded: rewardedId == null ? null : new Fn<MobvistaCfg, RewardedFns>(
        cfg => rewarded(network, MobvistaSDK.Mobvista.rewardedVideo(rewardedId(cfg)))
      )
    );

    /// <summary>
    /// Both factories read the same Mobvista config but run under separate network ids with
    /// different interstitial ids.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory
      factory = create(AdNetwork.Mobvista, cfg => cfg.interstitialId, null),
      factoryVideo = create(AdNetwork.MobvistaVideo, cfg => cfg.interstitialVideoId, cfg => cfg.rewardedId);
  }
}

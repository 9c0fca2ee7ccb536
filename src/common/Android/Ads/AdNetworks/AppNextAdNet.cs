/*
 * Connects the AppNext Unity adapter to the game's ad layer on Android. The init function calls
 * the Java bridge's init and adds debug console entries. It then creates one banner, one
 * interstitial and one rewarded listener, which are kept in FactoryData and shared by every ad
 * that the later functions create. registerReporting turns listener callbacks into CacheResult
 * streams and polls every 2 seconds to report a loaded ad that is no longer ready as Expired.
 * AppNextAd wraps a Java ad object's ready, load and show methods and can run an action after
 * showing.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELGame.LORVARELGame;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class AppNextAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Used as the network tag for all logging in this class.
    /// </summary>
    const AdNetwork NETWORK = AdNetwork.AppNext;
    /// <summary>
    /// Package prefix for the Java bridge and the Java ad classes; it is public because
    /// AppNextInterstitial builds its class name from it.
    /// </summary>
    public const string PACKAGE = "com.beltelor.appnext_unity_adapter";

    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.AppNext, new[] { RuntimePlatform.Android },
        initData => {
          var config = initData.cfg.appNext;
          // The Java bridge is initialized before any ad objects are created.
          init();
          
          LORVARELLib.Components.DebugConsole.DConsole.instance.onShow += dc => {
            var reg = dc.registrarFor(AdNetwork.AppNext.ToString());
            // Console-created ads get their own listeners, so their events never reach the
            // production cache streams.
            registerBannerDConsole(reg, "banner", () => {
              var listener = new AppnextBannerListener();
              registerLogger("dconsole banner", listener);
              return new AppnextBanner(
                false, config.bannerId, listener
              );
            });
            registerInterstitialDConsole(reg, "interstitial", () => {
              var listener = new AppNextInterstitialAdListener();
              var interstitial = new AppNextInterstitial(
                config.interstitialId, listener
              );
              registerLogger("dconsole interstitial", listener);
              return interstitial;
            });
            registerInterstitialDConsole(reg, "video", () => {
              var videoListener = new AppNextRewardedVideoAdListener();
              var video = new AppNextRewardedVideo(config.incentivizedId, videoListener);
              registerLogger("dconsole video", videoListener);
              registerLogger("dconsole video", video);
              return video;
            });
          };
          
          // These single listeners are shared by all ads built from this data; each banner call
          // attaches another pair of handlers to the same bannerListener.
          var bannerListener = new AppnextBannerListener();
          var interstitialListener = new AppNextInterstitialAdListener();
          var rewardedListener = new AppNextRewardedVideoAdListener();
          if (adNetworkLogging.value) {
            registerLogger("banner", bannerListener);
            registerLogger("interstitial", interstitialListener);
            registerLogger("rewarded", rewardedListener);
          }
          return createData(new FactoryData(config, interstitialListener, rewardedListener, bannerListener));
        },
        
        (data, type) => { 
          var banner = new AppnextBanner(type == BannerCfg.Type.Top, data.cfg.bannerId, data.bannerListener);
          var cacheResult = new Subject<CacheResult>();
          data.bannerListener.onLoaded += () => cacheResult.push(CacheResult.Ad);
          // An error string of exactly "No Ads" counts as NoFill; any other error counts as Fail.
          data.bannerListener.onError += error => cacheResult.push(
            error == "No Ads" ? CacheResult.NoFill : CacheResult.Fail
          );
          return standardBannerFns(NETWORK, banner, cacheResult);
        }, 
        
        data => {
          var events = new SingleSubscriberAdEventListeners();
          // hasAd is cleared after show, so the expiry poll does not report an ad that was shown
          // as Expired.
          var hasAd = Ref.a(false);
          var interstitial = new AppNextInterstitial(data.cfg.interstitialId, data.interstitialListener,
            () => hasAd.value = false);
          data.interstitialListener.onAdOpened += events.shown;
          data.interstitialListener.onAdClicked += events.clicked;
          data.interstitialListener.onAdClosed += events.closed;
          return standardInterstitialFns(
            NETWORK, interstitial,
            registerReporting(data.interstitialListener, () => interstitial.ready, hasAd), events
          );
        },
        
        data => {
          var hasAd = Ref.a(false);
          // Works like the interstitial above, but passes no event listeners to
          // standardRewardedFns.
          var rewarded = new AppNextRewardedVideo(data.cfg.incentivizedId, data.rewardedListener, () => hasAd.value = false);
          return standardRewardedFns(
            NETWORK, rewarded,
            registerReporting(data.rewardedListener, () => rewarded.ready, hasAd)
          );
        }
      );

    /// <summary>
    /// The AppNext config and shared listeners that the init function hands to the other factory
    /// functions.
    /// </summary>
    struct FactoryData {
      public readonly AppNextCfg cfg;
      public readonly AppNextInterstitialAdListener interstitialListener;
      public readonly AppNextRewardedVideoAdListener rewardedListener;
      public readonly AppnextBannerListener bannerListener;

      public FactoryData(
        AppNextCfg cfg, AppNextInterstitialAdListener interstitialListener, AppNextRewardedVideoAdListener rewardedListener, 
        AppnextBannerListener bannerListener
      ) {
        this.cfg = cfg;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.bannerListener = bannerListener;
      }
    }

    #region Rewarding reporting
    /// <summary>
    /// Turns load outcomes into cache results and tracks hasAd. For example, onAdLoaded pushes Ad
    /// and sets hasAd. If a later 2 second tick finds check() false, it pushes Expired and clears
    /// hasAd, so the expiry is reported once per load.
    /// </summary>
    static Subject<CacheResult> registerReporting(
      IAppNextInterstitialAdListener adListener, CheckIfHasAdNow check, Ref<bool> hasAd
    ) {
      var cacheResult = new Subject<CacheResult>();
      adListener.onAdLoaded += _ => {
        cacheResult.push(CacheResult.Ad);
        hasAd.value = true;
      };
      adListener.onNoAds += () => {
        cacheResult.push(CacheResult.NoFill);
        hasAd.value = false;
      };
      adListener.onAdError += err => {
        cacheResult.push(CacheResult.Fail);
        hasAd.value = false;
      };

      // The callback returns true on every tick, and while hasAd is false a tick pushes nothing.
      ASync.EveryXSeconds(2, () => {
        if (hasAd.value && !check()) {
          cacheResult.push(CacheResult.Expired);
          hasAd.value = false;
        }
        return true;
      });
      
      return cacheResult;
    }
    #endregion

    #region Logging
    /// <summary>
    /// Logs every interstitial listener event under "name eventName"; onAdLoaded and onAdError also
    /// log their string argument.
    /// </summary>
    static void registerLogger(string name, IAppNextInterstitialAdListener adListener) {
      adListener.onAdLoaded += loggerAct<string>(NETWORK, $"{name} {nameof(IAppNextInterstitialAdListener.onAdLoaded)}");
      adListener.onAdClicked += logger0(NETWORK, $"{name} {nameof(IAppNextInterstitialAdListener.onAdClicked)}");
      adListener.onAdClosed += logger0(NETWORK, $"{name} {nameof(IAppNextInterstitialAdListener.onAdClosed)}");
      adListener.onAdOpened += logger0(NETWORK, $"{name} {nameof(IAppNextInterstitialAdListener.onAdOpened)}");
      adListener.onNoAds += logger0(NETWORK, $"{name} {nameof(IAppNextInterstitialAdListener.onNoAds)}");
      adListener.onAdError += loggerAct<string>(NETWORK, $"{name} {nameof(IAppNextInterstitialAdListener.onAdError)}");
    }
    
    static void registerLogger(string name, IAppNextRewardedVideoAdListener adListener) {
      // The rewarded listener is logged through the interstitial overload for the shared events,
      // and onVideoEnded is added on top.
      registerLogger(name, (IAppNextInterstitialAdListener) adListener);
      adListener.onVideoEnded += logger0(NETWORK, $"{name} {nameof(IAppNextRewardedVideoAdListener.onVideoEnded)}");
    }
    
    /// <summary>
    /// Logs the adWatched result of a rewarded ad.
    /// </summary>
    static void registerLogger(string name, IStandardRewarded ad) {
      ad.adWatched += logger<bool>(NETWORK, $"{name} {nameof(IStandardRewarded.adWatched)}");
    }
    static void registerLogger(string name, AppnextBannerListener adListener) {
      adListener.onLoaded += logger0(NETWORK, $"{name} {nameof(AppnextBannerListener.onLoaded)}");
      adListener.onClick += logger0(NETWORK, $"{name} {nameof(AppnextBannerListener.onClick)}");
      adListener.onImpression += logger0(NETWORK, $"{name} {nameof(AppnextBannerListener.onImpression)}");
      adListener.onError += loggerAct<string>(NETWORK, $"{name} {nameof(AppnextBannerListener.onError)}");
    }
    #endregion

    #region Initialisation
    /// <summary>
    /// The using block disposes the Java class reference once the static init call returns.
    /// </summary>
    static void init() {
      using (var adUnityBridge = Droid.jc($"{PACKAGE}.AppNextAdBridge")) {
        adUnityBridge.CallStatic("init");
      }
    }
    #endregion
  }

  /// <summary>
  /// Base for AppNext Java-backed ads; ready, load and show call Java methods with the same names
  /// through nameof, so renaming them changes which Java method is called.
  /// </summary>
  public abstract class AppNextAd : com.beltelor.LORVARELLib.Android.Bindings.Binding, IStandardInterstitial {
    readonly Action afterShow;

    protected AppNextAd(AndroidJavaObject java, Action afterShow = null) : base(java) {
      this.afterShow = afterShow;
    }

    public bool ready => java.Call<bool>(nameof(ready));

    public void load() => java.Call(nameof(load));

    /// <summary>
    /// afterShow runs after the Java show call returns; the factory uses it to clear its hasAd
    /// flag.
    /// </summary>
    public void show() {
      java.Call(nameof(show));
      afterShow?.Invoke();
    }
  }

  public class AppNextInterstitial : AppNextAd {
    /// <summary>
    /// The Java object is created through the static "create" method of the adapter's
    /// AppNextInterstitial class, using the ad id and listener.
    /// </summary>
    public AppNextInterstitial(string adId, IAppNextInterstitialAdListener adListener, Action afterShow = null) : 
    base(new AndroidJavaClass($"{AppNextAdNet.PACKAGE}.AppNextInterstitial").csjo("create", adId, adListener), afterShow) {}
  }
}

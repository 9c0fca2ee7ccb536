/*
 * Connects the AppLovin SDK to the game's ad layer on Android. The init function runs first. It
 * passes the consent flags to the SDK and creates a persistent GameObject whose AppLovinCallbacks
 * component receives the SDK's event strings. It then sets the SDK key, initializes the SDK, adds
 * debug console commands and packs everything into FactoryData. The banner, interstitial and
 * rewarded functions then read that data. Banners are Java Banner objects, each with its own
 * listener proxy. Interstitial and rewarded ads go through the shared SDK object and the shared
 * callbacks, and their load events become CacheResult streams.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.user_consent;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELGame.LORVARELGame;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class AppLovinAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Java class names: BANNER is built by Droid.javaObject, and IUNITY_AD_LISTENER is the
    /// interface that AppLovinBannerListener implements as a proxy.
    /// </summary>
    const string PATH = "com.beltelor.applovin_wrapper";
    const string IUNITY_AD_LISTENER = PATH + ".IUnityAdListener";
    const string BANNER = PATH + ".banner.Banner";
    
    /// <summary>
    /// getTierCfg picks which AppLovinTierCfg, and so which banner, interstitial and rewarded zone
    /// ids, this provider uses, while the SDK key always comes from the shared AppLovin section of
    /// the config.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(
      AdNetwork NETWORK, Fn<LORVARELConfig, AppLovinTierCfg> getTierCfg
    ) => new AdNetworkProvider.Factory<FactoryData>(
      NETWORK, new[] { RuntimePlatform.Android },
      initData => {
        var appLovin = AppLovin.getDefaultPlugin();
        var tierConfig = getTierCfg(initData.cfg);
        
        // The consent setters take strings, so the booleans are passed as "true" or "false";
        // consent is "true" only when dataCollection.allowed() holds.
        AppLovin.SetHasUserConsent(initData.deps.targetingData.dataCollection.allowed() ? "true" : "false");
        // Marked age restricted only when dataCollection is exactly RestrictedByAge; any other
        // restriction reports "false" here.
        AppLovin.SetIsAgeRestrictedUser(
          initData.deps.targetingData.dataCollection == user_consent.ThingRestriction.RestrictedByAge 
            ? "true" : "false"
        );

        // The SDK is given this object's name, and events are delivered to the AppLovinCallbacks
        // component on it; DontDestroyOnLoad keeps it alive across scene loads, so callbacks keep
        // arriving after a scene change.
        var gameObj = new GameObject("applovin callbacks");
        var callbacks = gameObj.AddComponent<AppLovinCallbacks>();
        appLovin.setAdListener(gameObj.name);
        UnityEngine.Object.DontDestroyOnLoad(gameObj);
        if (adNetworkLogging.value) {
          callbacks.eventReceived += logger<string>(NETWORK, nameof(AppLovinCallbacks.eventReceived));
        }
        
        // The SDK key is set before initializeSdk is called.
        appLovin.setSdkKey(initData.cfg.appLovin.shared.sdkKey);
        appLovin.initializeSdk();

        if (adNetworkTestMode.value) AppLovin.SetTestAdsEnabled("true");
        
        // Runs on every console show, so each show gets a fresh isTopBanner that starts false.
        LORVARELLib.Components.DebugConsole.DConsole.instance.onShow += dc => {
          var reg = dc.registrarFor(NETWORK.ToString());
          var isTopBanner = false;
          // The toggle and the banner factory below share the captured isTopBanner, so flipping it
          // affects only banners created afterwards.
          reg.registerToggle("top banner", () => isTopBanner, v => {
            isTopBanner = v;
          });

          registerBannerDConsole(reg, "banner", () => {
            var bannerListener = new AppLovinBannerListener();
            // The console banner's events are logged whether or not adNetworkLogging is on.
            registerLogger(NETWORK, "dconsole-banner", bannerListener);
            return new AppLovinBanner(
              isTopBanner, 
              tierConfig.bannerId,
              bannerListener
            );
          });
          
          reg.register(
            "Preload interstitial", 
            () => appLovin.preloadInterstitial(tierConfig.interstitialId)
          );
          
          reg.register<bool>(
            "Interstitial loaded?", 
            () => appLovin.hasPreloadedInterstitial(tierConfig.interstitialId)
          );

          reg.register(
            "Show Interstitial",
            () => appLovin.showInterstitialForZoneId(tierConfig.interstitialId)
          );
          
          reg.register(
            "Load Incentivized",
            () => appLovin.loadIncentInterstitial(tierConfig.rewardedId)
          );
          
          reg.register<bool>(
            "Has Incentivized?",
            () => appLovin.isIncentInterstitialReady(tierConfig.rewardedId)
          );

          reg.register(
            "Show Incentivized",
            () => appLovin.showIncentInterstitialForZoneId(tierConfig.rewardedId)
          );
        };
        
        return createData(new FactoryData(appLovin, callbacks, tierConfig));
      },

      (data, type) => {
        // Each banner gets its own listener, so its cache results come only from that banner;
        // logging is attached only when adNetworkLogging is on.
        var bannerListener = new AppLovinBannerListener();
        if (adNetworkLogging.value) {
          registerLogger(NETWORK, "banner", bannerListener);
        }

        return standardBannerFns(
          NETWORK, new AppLovinBanner(type == BannerCfg.Type.Top, data.appLovinTierCfg.bannerId, bannerListener),
          createCacheResults(bannerListener)
        );
      }, 
      
      data => {
        // Interstitial loads map to Ad on success and Fail otherwise; this path never reports
        // NoFill.
        var cacheResult = new Subject<CacheResult>();
        data.callbacks.onInterstitialLoad += success => {
          cacheResult.push(success ? CacheResult.Ad : CacheResult.Fail);
        };
        // Before each show, report is subscribed, so the shared displayed and hidden callbacks
        // reach the report of the show in progress.
        var events = new SingleSubscriberAdEventListeners();
        data.callbacks.onInterstitialDisplayed += events.shown;
        data.callbacks.onInterstitialHidden += events.closed;
        
        return interstitialFns(
          NETWORK,
          () => data.sdk.preloadInterstitial(data.appLovinTierCfg.interstitialId),
          report => {
            events.subscribe(report);
            data.sdk.showInterstitialForZoneId(data.appLovinTierCfg.interstitialId);
          }, cacheResult, F.some<CheckIfHasAdNow>(() => 
            data.sdk.hasPreloadedInterstitial(data.appLovinTierCfg.interstitialId)
          )
        );
      },
      
      data => {
        var cacheResult = new Subject<CacheResult>();
        data.callbacks.onRewardedLoad += success => {
          cacheResult.push(success ? CacheResult.Ad : CacheResult.Fail);
        };

        return rewardedFns(
          NETWORK, 
          () => data.sdk.loadIncentInterstitial(data.appLovinTierCfg.rewardedId),
          () => Future<bool>.async((p, f) => {
            Action onApproved = () => p.complete(true);
            Action onRejected = () => p.complete(false);
            data.callbacks.onRewardApproved += onApproved;
            data.callbacks.onRewardRejected += onRejected;
            data.callbacks.onRewardTimeout += onRejected;
            data.callbacks.onUserClosedEarly += onRejected;
            f.onComplete(_ => {
              data.callbacks.onRewardApproved -= onApproved;
              data.callbacks.onRewardRejected -= onRejected;
              data.callbacks.onRewardTimeout -= onRejected;
              data.callbacks.onUserClosedEarly -= onRejected;
            });
            data.sdk.showIncentInterstitialForZoneId(data.appLovinTierCfg.rewardedId);
          }),
          cacheResult, F.some<CheckIfHasAdNow>(() => 
            data.sdk.isIncentInterstitialReady(data.appLovinTierCfg.rewardedId)
          )
        );
      }
    );

    /// <summary>
    /// Maps banner listener events to cache results: adReceived gives Ad, noFill gives NoFill and
    /// adNotReceived gives Fail, with its message dropped.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(AppLovinBannerListener bannerListener) {
      var sub = new Subject<CacheResult>();
      bannerListener.adReceived += () => sub.push(CacheResult.Ad);
      bannerListener.noFill += () => sub.push(CacheResult.NoFill);
      bannerListener.adNotReceived += _ => sub.push(CacheResult.Fail);
      return sub;
    }

    /// <summary>
    /// Logs each banner listener event under "prefix|eventName"; adNotReceived also logs its string
    /// argument.
    /// </summary>
    static void registerLogger(AdNetwork network, string prefix, AppLovinBannerListener bannerListener) {
      bannerListener.adClicked += logger0(network, $"{prefix}|{nameof(AppLovinBannerListener.adClicked)}");
      bannerListener.adReceived += logger0(network, $"{prefix}|{nameof(AppLovinBannerListener.adReceived)}");
      bannerListener.adDisplayed += logger0(network, $"{prefix}|{nameof(AppLovinBannerListener.adDisplayed)}");
      bannerListener.adHidden += logger0(network, $"{prefix}|{nameof(AppLovinBannerListener.adHidden)}");
      bannerListener.noFill += logger0(network, $"{prefix}|{nameof(AppLovinBannerListener.noFill)}");
      bannerListener.adNotReceived += loggerAct<string>(network, $"{prefix}|{nameof(AppLovinBannerListener.adNotReceived)}");
    }

    /// <summary>
    /// A StandardBanner backed by a Java Banner built from position, zone id and the listener proxy
    /// that receives its callbacks.
    /// </summary>
    class AppLovinBanner : StandardBanner {
      public AppLovinBanner(bool isTopBanner, [NotNull] string zoneId, AppLovinBannerListener bannerListener) :
      base(Droid.javaObject(BANNER, isTopBanner, zoneId, bannerListener)) {}
    }

    /// <summary>
    /// Holds what the init function produced, for use by the banner, interstitial and rewarded
    /// functions.
    /// </summary>
    struct FactoryData : IEquatable<FactoryData> {
      public readonly AppLovin sdk;
      public readonly AppLovinCallbacks callbacks;
      public readonly AppLovinTierCfg appLovinTierCfg;

      public FactoryData(AppLovin sdk, AppLovinCallbacks callbacks, AppLovinTierCfg appLovinTierCfg) {
        this.sdk = sdk;
        this.callbacks = callbacks;
        this.appLovinTierCfg = appLovinTierCfg;
      }
      public override string ToString() => $"FactoryData(sdk: {sdk}, callbacks: {callbacks}, appLovinTierCfg: {appLovinTierCfg})";
      public override int GetHashCode() {
        unchecked {
          // Each field's hash is mixed in by multiplying the running value by 397 and XOR-ing, and
          // null references count as 0. For example, hashes 1, 2 and 3 give ((1*397)^2)*397^3 =
          // 157214. unchecked lets the multiplications wrap on overflow.
          var hashCode = 0;
          hashCode = (hashCode*397) ^ (sdk != null ? sdk.GetHashCode() : 0);
          hashCode = (hashCode*397) ^ (callbacks != null ? callbacks.GetHashCode() : 0);
          hashCode = (hashCode*397) ^ appLovinTierCfg.GetHashCode();
          return hashCode;
        }
      }
      public bool Equals(FactoryData other) =>
        sdk.Equals(other.sdk) && callbacks.Equals(other.callbacks) && appLovinTierCfg.Equals(other.appLovinTierCfg);
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        // Returns false for null or any object that is not a FactoryData, and otherwise compares
        // field by field.
        return obj is FactoryData && Equals((FactoryData) obj);
      }
      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }

    /// <summary>
    /// Receives calls on the Java IUnityAdListener interface and re-raises them as C# events.
    /// </summary>
    class AppLovinBannerListener : BaseAdListener {
      public event Act<string> adNotReceived;
      public event Action noFill;
      public event Action adClicked;
      public event Action adReceived;
      public event Action adDisplayed;
      public event Action adHidden;

      public AppLovinBannerListener() : base(IUNITY_AD_LISTENER) {}

      public override AndroidJavaObject Invoke(string methodName, object[] args) {
        // Dispatches on the Java method name; the case strings must match the interface's method
        // names exactly.
        switch (methodName) {
          case "onAdReceived": invoke(() => adReceived); break;
          case "onAdDisplayed": invoke(() => adDisplayed); break;
          case "onAdHidden": invoke(() => adHidden); break;
          case "onNoFill": invoke(() => noFill); break;
          case "onAdClicked": invoke(() => adClicked); break;
          // The first Java argument is cast to string and passed on as the failure message.
          case "onAdNotReceived": invoke(() => adNotReceived, (string) args[0]); break;
          // Names not handled here are left to BaseAdListener.
          default: return base.Invoke(methodName, args);
        }
        // Handled callbacks return no Java object.
        return null;
      }
    }
  }
}

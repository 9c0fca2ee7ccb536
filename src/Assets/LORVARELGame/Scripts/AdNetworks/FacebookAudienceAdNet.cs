/*
 * Connects an Android ad network to the game's ad-provider framework through static Java calls.
 * The first lambda given to the Factory reads the network config, passes the child-directed flag
 * to Java and makes one listener proxy per ad format. It bundles these into FactoryData, which
 * each format builder receives. Each builder turns its proxy's load and error events into a
 * CacheResult stream through createCacheResultSubject. Rewarded show resolves a Future<bool> from
 * the video's completion, close or error events. The Java class handles are left null when running
 * in the editor.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class FacebookAudienceAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Used to build the Java listener interface names the proxies implement, e.g.
    /// "com.generated.facebook_audience.BaseListener".
    /// </summary>
    const string JAVA_MODULE = "facebook_audience";
    /// <summary>
    /// Error codes as delivered to onAdError; of these, NO_FILL selects CacheResult.NoFill in
    /// createCacheResultSubject and any other code gives Fail.
    /// </summary>
    const int NETWORK_ERROR = 1000;
    const int NO_FILL = 1001;
    const int LOAD_TOO_FREQUENTLY = 1002;
    const int DISPLAY_FORMAT_MISMATCH = 1011;
    const int NOT_AN_APP_ADMIN_DEVELOPER_OR_TESTER = 1203;
    const int SERVER_ERROR = 2000;
    const int INTERNAL_ERROR = 2001;

    /// <summary>
    /// The Factory gets the network, the Android-only platform list and four lambdas in order: init
    /// producing FactoryData, then builders for banner (also given the banner type), interstitial
    /// and rewarded.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(
      AdNetwork NETWORK,
      Fn<LORVARELConfig, FacebookAudienceCfg> getCfg
    ) => new AdNetworkProvider.Factory<FactoryData>(
      NETWORK, new[] { RuntimePlatform.Android },
      initData => {
        var fbAudienceCfg = getCfg(initData.cfg);
        // Set on the Java side before any ad object is created through the binding.
        FacebookAudienceBinding.setIsChildDirected(fbAudienceCfg.isChildrenDirected);

        // Created once here and carried in FactoryData, so every builder run adds its handlers to
        // these same proxy instances.
        var baseListener = new BaseListenerProxy();
        var intersitialListener = new InterstitialListenerProxy();
        var rewardedListener = new RewardedListenerProxy();

        // Logs placement ids and banner size as name|value pairs, only when the adNetworkLogging
        // flag is set.
        if (LORVARELGame.adNetworkLogging.value)
          LORVARELLib.Logger.Log.d.debug($"{NETWORK}|" +
            $"{nameof(fbAudienceCfg.bannerPlacementId)}|{fbAudienceCfg.bannerPlacementId}|" +
            $"{nameof(fbAudienceCfg.interstitialPlacementId)}|{fbAudienceCfg.interstitialPlacementId}|" +
            $"{nameof(fbAudienceCfg.rewardedPlacementId)}|{fbAudienceCfg.rewardedPlacementId}|" +
            $"{nameof(fbAudienceCfg.bannerSize)}|{fbAudienceCfg.bannerSize}"
          );
        
        return createData(new FactoryData(fbAudienceCfg, baseListener, intersitialListener, rewardedListener));
      },
      (data, type) => {
        // Only BannerCfg.Type.Top passes true; every other type passes false.
        var isTopBanner = type == BannerCfg.Type.Top;
        var bannerId = data.cfg.bannerPlacementId;
        var bannerSize = data.cfg.bannerSize;
        var listener = data.bannerListener;
        if (LORVARELGame.adNetworkLogging.value) listener.registerLogger($"{NETWORK}|banner|", LORVARELLib.Logger.Log.d);
        // Handlers are attached before the Java banner is created with this listener, so load and
        // error callbacks from it reach the subject.
        var cacheResult = createCacheResultSubject(
          onAdLoaded => listener.onAdLoaded += onAdLoaded,
          onAdError => listener.onAdError += onAdError
        );
        IStandardBanner banner = FacebookAudienceBinding.banner(bannerId, isTopBanner, bannerSize, data.bannerListener);
        return standardBannerFns(NETWORK, banner, cacheResult);
      },
      data => {
        var listener = data.intersitialListener;
        // The proxy is handed to Java at creation; logging and cache handlers added after still
        // fire, since they are stored in the proxy's C# events.
        var interstitial = FacebookAudienceBinding.interstitial(data.cfg.interstitialPlacementId, listener);
        if (LORVARELGame.adNetworkLogging.value) listener.registerLogger($"{NETWORK}|interstitial|", LORVARELLib.Logger.Log.d);
        var cacheResult = createCacheResultSubject(
          onAdLoaded => listener.onAdLoaded += onAdLoaded,
          onAdError => listener.onAdError += onAdError
        );
        return standardInterstitialFns(NETWORK, interstitial, cacheResult);
      },
      data => {
        var listener = data.rewardedListener;
        var rewarded = FacebookAudienceBinding.rewarded(data.cfg.rewardedPlacementId, listener);
        if (LORVARELGame.adNetworkLogging.value) listener.registerLogger($"{NETWORK}|rewarded|", LORVARELLib.Logger.Log.d);
        var cacheResult = createCacheResultSubject(
          onAdLoaded => listener.onAdLoaded += onAdLoaded,
          onAdError => listener.onAdError += onAdError
        );
        // rewardedFns gets the load call, a show function returning Future<bool>, the cache stream
        // and a readiness check reading rewarded.ready. Handlers are attached before
        // rewarded.show() so callbacks raised during show are caught. The first event to call
        // tryComplete decides the result: completed then closed yields true, closed or an error
        // yields false.
        return rewardedFns(NETWORK, rewarded.load, () => Future<bool>.async((p, f) => {
          void onError(int errorCode, string errorMessage) => p.tryComplete(false);
          listener.onAdError += onError;
          void OnRewardedVideoClosed() => p.tryComplete(false);
          void OnRewardedVideoCompleted() => p.tryComplete(true);
          listener.onRewardedVideoClosed += OnRewardedVideoClosed;
          listener.onRewardedVideoCompleted += OnRewardedVideoCompleted;
          // Once the future completes, the three handlers are removed, so a later show does not
          // also resolve an old future or keep growing the event lists.
          f.onComplete(_ => {
            listener.onAdError -= onError;
            listener.onRewardedVideoClosed -= OnRewardedVideoClosed;
            listener.onRewardedVideoCompleted -= OnRewardedVideoCompleted;
          });
          rewarded.show();
        }), cacheResult, F.some((CheckIfHasAdNow) (() => rewarded.ready)));

      }
    );

    /// <summary>
    /// Immutable bundle of the config and the three proxies, passed from the init lambda to each
    /// format builder.
    /// </summary>
    struct FactoryData : IEquatable<FactoryData> {
      public readonly FacebookAudienceCfg cfg;
      public readonly BaseListenerProxy bannerListener;
      public readonly InterstitialListenerProxy intersitialListener;
      public readonly RewardedListenerProxy rewardedListener;

      public FactoryData(
        FacebookAudienceCfg cfg,
        BaseListenerProxy bannerListener,
        InterstitialListenerProxy intersitialListener,
        RewardedListenerProxy rewardedListener
      ) {
        this.cfg = cfg;
        this.bannerListener = bannerListener;
        this.intersitialListener = intersitialListener;
        this.rewardedListener = rewardedListener;
      }

      public override string ToString() => 
        $"FactoryData(" +
        $"{nameof(cfg)}: {cfg}, " +
        $"{nameof(bannerListener)}: {bannerListener}, " +
        $"{nameof(intersitialListener)}: {intersitialListener}, " +
        $"{nameof(rewardedListener)}: {rewardedListener}" +
        $")";

      /// <summary>
      /// Folds each field in as hash*397 XOR fieldHash, with null listeners counting as 0;
      /// unchecked lets the multiplication wrap. With cfg hash h and all listener hashes 0, the
      /// result is h*397^3, i.e. 62,570,773*h modulo 2^32.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          int hashCode = 0;
          hashCode = hashCode * 397 ^ cfg.GetHashCode();
          hashCode = hashCode * 397 ^ (bannerListener == null ? 0 : bannerListener.GetHashCode());
          hashCode = hashCode * 397 ^ (intersitialListener == null ? 0 : intersitialListener.GetHashCode());
          hashCode = hashCode * 397 ^ (rewardedListener == null ? 0 : rewardedListener.GetHashCode());
          return hashCode;
        }
      }

      /// <summary>
      /// Compares each field with that field's own Equals, config first, then the banner,
      /// interstitial and rewarded proxies.
      /// </summary>
      public bool Equals(FactoryData other) {
        return
          cfg.Equals(other.cfg) &&
          bannerListener.Equals(other.bannerListener) &&
          intersitialListener.Equals(other.intersitialListener) &&
          rewardedListener.Equals(other.rewardedListener);
      }

      public override bool Equals(object obj) {
        if (obj is null) return false;
        // Type check before unboxing, so an object of another type returns false instead of
        // throwing on the cast.
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }

    /// <summary>
    /// These delegates let createCacheResultSubject subscribe to any of the three proxy types,
    /// which declare their events separately.
    /// </summary>
    delegate void RegisterOnAdLoaded(Action callback);

    delegate void RegisterOnAdError(Action<int, string> callback);

    /// <summary>
    /// Pushes Ad on each load and one value per error, e.g. onAdError(1001, msg) pushes NoFill and
    /// onAdError(2000, msg) pushes Fail. Nothing is pushed until the registered event fires.
    /// </summary>
    static Subject<CacheResult> createCacheResultSubject(
      RegisterOnAdLoaded registerOnAdLoaded,
      RegisterOnAdError registerOnAdError
    ) {
      var result = new Subject<CacheResult>();
      registerOnAdLoaded(() => result.push(CacheResult.Ad));
      registerOnAdError((errorCode, _) => result.push(errorCode == NO_FILL ? CacheResult.NoFill : CacheResult.Fail));
      return result;
    }

    /// <summary>
    /// Adds no behaviour to StandardBanner.
    /// </summary>
    class FacebookAudienceBanner : StandardBanner {
      public FacebookAudienceBanner(AndroidJavaObject java) : base(java) {}
    }

    /// <summary>
    /// Java calls arrive by method name and invokeOnMain raises the matching C# event. onAdError
    /// args are cast to int and string in that order. Names not in the switch go to the base class.
    /// </summary>
    public class BaseListenerProxy : JavaListenerProxy {
      public event Action onAdLoaded;
      public event Action<int, string> onAdError;
      public event Action onAdClicked;
      public event Action onAdLoggingImpression;
      public BaseListenerProxy() : base("com.generated." + JAVA_MODULE + ".BaseListener") { }

      protected override void invokeOnMain(string methodName, object[] args) {
        switch (methodName) {
          case "onAdLoaded": onAdLoaded?.Invoke(); break;
          case "onAdError": onAdError?.Invoke((int) args[0], (string) args[1]); break;
          case "onAdClicked": onAdClicked?.Invoke(); break;
          case "onAdLoggingImpression": onAdLoggingImpression?.Invoke(); break;
          default: base.invokeOnMain(methodName, args); break;
        }
      }

      /// <summary>
      /// Adds debug handlers next to the existing ones; calling it twice logs each event twice.
      /// </summary>
      public void registerLogger(string prefix, ILog log) {
        onAdLoaded += () => log.debug(prefix + nameof(onAdLoaded) + "()");
        onAdError += (errorCode, errorMessage) => log.debug(prefix + nameof(onAdError) + "(" + errorCode + ", " + errorMessage + ")");
        onAdClicked += () => log.debug(prefix + nameof(onAdClicked) + "()");
        onAdLoggingImpression += () => log.debug(prefix + nameof(onAdLoggingImpression) + "()");
      }
    }

    /// <summary>
    /// Lists the method names that BaseListenerProxy's switch handles.
    /// </summary>
    interface BaseListener {
      void onAdLoaded();
      void onAdError(int errorCode, string errorMessage);
      void onAdClicked();
      void onAdLoggingImpression();
    }

    /// <summary>
    /// Handles the base listener calls plus the displayed and dismissed calls, dispatched the same
    /// way as BaseListenerProxy.
    /// </summary>
    public class InterstitialListenerProxy : JavaListenerProxy {
      public event Action onInterstitialDisplayed;

      public event Action onInterstitialDismissed;
      public event Action onAdLoaded;
      public event Action<int, string> onAdError;
      public event Action onAdClicked;
      public event Action onAdLoggingImpression;

      public InterstitialListenerProxy() : base("com.generated." + JAVA_MODULE + ".InterstitialListener") { }
      
      protected override void invokeOnMain(string methodName, object[] args) {
        switch (methodName) {
          case "onInterstitialDisplayed": onInterstitialDisplayed?.Invoke(); break;
          case "onInterstitialDismissed": onInterstitialDismissed?.Invoke(); break;
          case "onAdLoaded": onAdLoaded?.Invoke(); break;
          case "onAdError": onAdError?.Invoke((int) args[0], (string) args[1]); break;
          case "onAdClicked": onAdClicked?.Invoke(); break;
          case "onAdLoggingImpression": onAdLoggingImpression?.Invoke(); break;
          default: base.invokeOnMain(methodName, args); break;
        }
      }

      public void registerLogger(string prefix, ILog log) {
        onInterstitialDisplayed += () => log.debug(prefix + nameof(onInterstitialDisplayed) + "()");
        onInterstitialDismissed += () => log.debug(prefix + nameof(onInterstitialDismissed) + "()");
        onAdLoaded += () => log.debug(prefix + nameof(onAdLoaded) + "()");
        onAdError += (errorCode, errorMessage) => log.debug(prefix + nameof(onAdError) + "(" + errorCode + ", " + errorMessage + ")");
        onAdClicked += () => log.debug(prefix + nameof(onAdClicked) + "()");
        onAdLoggingImpression += () => log.debug(prefix + nameof(onAdLoggingImpression) + "()");
      }
    }
    
    /// <summary>
    /// Lists the method names that InterstitialListenerProxy handles beyond the base ones.
    /// </summary>
    interface InterstitialListener : BaseListener {
      void onInterstitialDisplayed();
      void onInterstitialDismissed();
    }
    
    /// <summary>
    /// Handles the base listener calls plus video completed and closed, which the rewarded show
    /// future waits on.
    /// </summary>
    public class RewardedListenerProxy : JavaListenerProxy {
      public event Action onRewardedVideoCompleted;
      public event Action onRewardedVideoClosed;
      public event Action onAdLoaded;
      public event Action<int, string> onAdError;
      public event Action onAdClicked;
      public event Action onAdLoggingImpression;
      
      public RewardedListenerProxy() : base("com.generated." + JAVA_MODULE + ".RewardedListener") { }
      protected override void invokeOnMain(string methodName, object[] args) {
        switch (methodName) {
          case "onRewardedVideoCompleted": onRewardedVideoCompleted?.Invoke(); break;
          case "onRewardedVideoClosed": onRewardedVideoClosed?.Invoke(); break;
          case "onAdLoaded": onAdLoaded?.Invoke(); break;
          case "onAdError": onAdError?.Invoke((int) args[0], (string) args[1]); break;
          case "onAdClicked": onAdClicked?.Invoke(); break;
          case "onAdLoggingImpression": onAdLoggingImpression?.Invoke(); break;
          default: base.invokeOnMain(methodName, args); break;
        }
      }
      
      public void registerLogger(string prefix, ILog log) {
        onRewardedVideoCompleted += () => log.debug(prefix + nameof(onRewardedVideoCompleted) + "()");
        onRewardedVideoClosed += () => log.debug(prefix + nameof(onRewardedVideoClosed) + "()");
        onAdLoaded += () => log.debug(prefix + nameof(onAdLoaded) + "()");
        onAdError += (errorCode, errorMessage) => log.debug(prefix + nameof(onAdError) + "(" + errorCode + ", " + errorMessage + ")");
        onAdClicked += () => log.debug(prefix + nameof(onAdClicked) + "()");
        onAdLoggingImpression += () => log.debug(prefix + nameof(onAdLoggingImpression) + "()");
      }
    }
    
    /// <summary>
    /// Lists the method names that RewardedListenerProxy handles beyond the base ones.
    /// </summary>
    interface RewardedListener : BaseListener {
      void onRewardedVideoCompleted();
      void onRewardedVideoClosed();
    }

    /// <summary>
    /// Each public method calls one static method on the Java binding class and wraps the Java
    /// object it returns. Rewarded ads are also wrapped as StandardInterstitial, whose load, show
    /// and ready the rewarded builder uses.
    /// </summary>
    static class FacebookAudienceBinding {
      static AndroidJavaClass jc = Application.isEditor ? null : new AndroidJavaClass("com.generated.facebook_audience.FacebookAudienceBinding");
      public static void setIsChildDirected(bool isChildrenDirected) { jc.CallStatic("setIsChildDirected", isChildrenDirected); }

      static AndroidJavaObject _banner(string placementId, bool isTopBanner, AndroidJavaObject adSize, AndroidJavaProxy listener) {
        return jc.CallStatic<AndroidJavaObject>("_banner", placementId, isTopBanner, adSize, listener);
      }

      /// <summary>
      /// The size enum is turned into a Java AdSize object by getBannerSize before the Java call is
      /// made.
      /// </summary>
      public static IStandardBanner banner(string placementId, bool isTopBanner, FacebookAudienceCfg.BannerSize size, AndroidJavaProxy listener) => new FacebookAudienceBanner(_banner(placementId, isTopBanner, getBannerSize(size), listener));

      static AndroidJavaObject _interstitial(string placementId, AndroidJavaProxy listener) {
        return jc.CallStatic<AndroidJavaObject>("_interstitial", placementId, listener);
      }

      public static StandardInterstitial interstitial(string placementId, AndroidJavaProxy listener) => new StandardInterstitial(_interstitial(placementId, listener));

      static AndroidJavaObject _rewarded(string placementId, AndroidJavaProxy listener) {
        return jc.CallStatic<AndroidJavaObject>("_rewarded", placementId, listener);
      }

      public static StandardInterstitial rewarded(string placementId, AndroidJavaProxy listener) => new StandardInterstitial(_rewarded(placementId, listener));
    }

    /// <summary>
    /// Each getter fetches one Java AdSize object from the Java size class.
    /// </summary>
    static class FacebookAudienceAdSize {
      static AndroidJavaClass jc = Application.isEditor ? null : new AndroidJavaClass("com.generated.facebook_audience.FacebookAudienceAdSize");

      public static AndroidJavaObject getAdSize_BANNER_320_50() {
        return jc.CallStatic<AndroidJavaObject>("getAdSize_BANNER_320_50");
      }

      public static AndroidJavaObject getAdSize_BANNER_320_90() {
        return jc.CallStatic<AndroidJavaObject>("getAdSize_BANNER_320_90");
      }

      public static AndroidJavaObject getAdSize_BANNER_300_250() {
        return jc.CallStatic<AndroidJavaObject>("getAdSize_BANNER_300_250");
      }
    }

    /// <summary>
    /// Maps each of the three config sizes to its Java getter. Any other value throws
    /// ArgumentOutOfRangeException before _banner is called.
    /// </summary>
    static AndroidJavaObject getBannerSize(FacebookAudienceCfg.BannerSize size) {
      switch (size) {
        case FacebookAudienceCfg.BannerSize.BANNER_320_50: return FacebookAudienceAdSize.getAdSize_BANNER_320_50();
        case FacebookAudienceCfg.BannerSize.BANNER_320_90: return FacebookAudienceAdSize.getAdSize_BANNER_320_90();
        case FacebookAudienceCfg.BannerSize.BANNER_300_250: return FacebookAudienceAdSize.getAdSize_BANNER_300_250();
        default: throw new ArgumentOutOfRangeException(nameof(size), size, null);
      }
    }
  }
}

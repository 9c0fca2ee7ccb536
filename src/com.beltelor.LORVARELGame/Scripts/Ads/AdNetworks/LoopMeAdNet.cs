/*
 * Connects an Android ad network to the game's ad provider system. A factory, limited to Android,
 * runs an initializer first. The initializer passes the data-collection consent to the Java SDK,
 * works out targeting values, and makes one listener per ad kind. When ad logging is on, it also
 * attaches logging handlers, and each time the debug console opens it adds console controls. The
 * initializer then packs the interstitial and rewarded listeners and the config into FactoryData,
 * which the interstitial and rewarded setup steps receive. Each setup step creates a Java-backed
 * interstitial object and turns listener callbacks into availability results and show or close
 * signals.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using DConsole = com.beltelor.LORVARELLib.Components.DebugConsole.DConsole;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class LoopMeAdNet : AdNetworkProviderHelpers {
    public const string JAVA_MODULE = "loopme";

    /// <summary>
    /// getCfg selects this network's settings from the game config. The FactoryData returned by the
    /// initializer is the data passed to both setupInterstitials and setupRewarded.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(
      AdNetwork NETWORK, Fn<LORVARELConfig, LoopMeCfg> getCfg
    ) =>
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] { RuntimePlatform.Android },
        initializer: initData => {
          // Consent is sent to the SDK at the start of initialization, before any ad object is
          // created in the setup steps below.
          LoopMeSdkBinding.setGdprConsent(
            AndroidActivity.current, initData.deps.targetingData.dataCollection.allowed()
          );

          var cfg = getCfg(initData.cfg);
          // This estimates the birth year as the current year minus the clamped age, so an age of
          // 30 gives the current year minus 30. When the age is None, yearOfBirth stays None.
          var yearOfBirth = 
            initData.deps.targetingData.age.map(age => DateTime.Now.Year - age.value.toIntClamped());
          var gender = initData.deps.targetingData.gender;

          // All three listeners are created here, but only the interstitial and rewarded ones go
          // into FactoryData. The banner listener only receives debug logging handlers.
          var bannerListener = new LoopMeAdListener();
          var interstitialListener = new LoopMeAdListener();
          var rewardedListener = new LoopMeAdListener();

          if (LORVARELGame.adNetworkLogging.value) {
            setupDebugListeners(NETWORK, "banner", bannerListener);
            setupDebugListeners(NETWORK, "interstitial", interstitialListener);
            setupDebugListeners(NETWORK, "rewarded", rewardedListener);
          }

          // This handler runs on every console show. The test ads get a fresh listener each time,
          // so the production listeners never see events from console-triggered ads.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            var topBannerActive = Ref.a(false);
            registrar.registerToggle("top banner", topBannerActive);
            registerInterstitialDConsole(
              registrar, "interstitial",
              () => new LoopMeInterstitial(cfg.interstitialAppKey, new LoopMeAdListener())
            );
            registerInterstitialDConsole(
              registrar, "rewarded", 
              () => new LoopMeInterstitial(cfg.rewardedAppKey, new LoopMeAdListener())
            );
          };

          return createData(new FactoryData(
            interstitialListener, rewardedListener, cfg, gender, yearOfBirth
          ));
        },
        setupInterstitials: data => {
          // Load results and expiry from the listener are pushed into this subject as CacheResult
          // values. standardInterstitialFns reads availability from it.
          var onAvailabilityChange = new Subject<CacheResult>();
          var interstitial = new LoopMeInterstitial(data.cfg.interstitialAppKey, data.interstitialListener);

          data.interstitialListener.adLoadFailed += _ => onAvailabilityChange.push(CacheResult.Fail);
          data.interstitialListener.adLoadSucceeded += () => onAvailabilityChange.push(CacheResult.Ad);
          data.interstitialListener.onExpire += () => onAvailabilityChange.push(CacheResult.Expired);

          // The display, click and dismiss callbacks are forwarded to these listeners, which are
          // the shown, clicked and closed signals handed to standardInterstitialFns.
          var singleSubListeners = new SingleSubscriberAdEventListeners();

          data.interstitialListener.adDisplayed += singleSubListeners.shown;
          data.interstitialListener.adInteraction += singleSubListeners.clicked;
          data.interstitialListener.adDismissed += singleSubListeners.closed;

          return standardInterstitialFns(NETWORK, interstitial, onAvailabilityChange, singleSubListeners);
        },
        setupRewarded: data => {
          // The rewarded ad is the same Java interstitial type, created with the rewarded app key
          // and its own listener.
          var rewarded = new LoopMeInterstitial(data.cfg.rewardedAppKey, data.rewardedListener);
          var onAvailabilityChange = new Subject<CacheResult>();

          data.rewardedListener.adLoadSucceeded += () => onAvailabilityChange.push(CacheResult.Ad);
          data.rewardedListener.adLoadFailed += _ => onAvailabilityChange.push(CacheResult.Fail);
          data.rewardedListener.onExpire += () => onAvailabilityChange.push(CacheResult.Expired);

          return rewardedFns(
            NETWORK,
            () => rewarded.load(),
            () => Future<bool>.async((p, f) => {
              void onDismiss() => p.tryComplete(false);
              void onRewardCompleted() => p.tryComplete(true);
              data.rewardedListener.adDismissed += onDismiss;
              data.rewardedListener.adRewardActionCompleted += onRewardCompleted;
              // The handlers are removed once the future completes, so repeated shows do not pile
              // up handlers on the shared listener.
              f.onComplete(_ => {
                data.rewardedListener.adDismissed -= onDismiss;
                data.rewardedListener.adRewardActionCompleted -= onRewardCompleted;
              });

              rewarded.show();
            }),
            onAvailabilityChange,
            F.some<CheckIfHasAdNow>(() => rewarded.ready)
          );
        }
      );

    /// <summary>
    /// This value type carries the initializer's output to the setup steps, with member-wise
    /// equality and hashing.
    /// </summary>
    struct FactoryData : IEquatable<FactoryData> {
      public readonly LoopMeAdListener interstitialListener, rewardedListener;
      public readonly LoopMeCfg cfg;
      public readonly Option<Gender> gender;
      public readonly Option<int> yearOfBirth;

      public FactoryData(
        LoopMeAdListener interstitialListener, LoopMeAdListener rewardedListener, LoopMeCfg cfg, 
        Option<Gender> gender, Option<int> yearOfBirth
      ) {
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.cfg = cfg;
        this.gender = gender;
        this.yearOfBirth = yearOfBirth;
      }

      public override string ToString() => 
        $"{nameof(FactoryData)}(" +
        $"{nameof(interstitialListener)}: {interstitialListener}, " +
        $"{nameof(rewardedListener)}: {rewardedListener}, " +
        $"{nameof(cfg)}: {cfg}, " +
        $"{nameof(gender)}: {gender}, " +
        $"{nameof(yearOfBirth)}: {yearOfBirth}" +
        ")";

      public override int GetHashCode() {
        unchecked {
          // The fields are combined by multiplying by 397 and XORing, and unchecked lets the
          // arithmetic wrap on overflow. A null listener contributes 0.
          var hashCode = (interstitialListener != null ? interstitialListener.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (rewardedListener != null ? rewardedListener.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ cfg.GetHashCode();
          hashCode = (hashCode * 397) ^ gender.GetHashCode();
          hashCode = (hashCode * 397) ^ yearOfBirth.GetHashCode();
          return hashCode;
        }
      }

      /// <summary>
      /// The static object.Equals treats two null listeners as equal and compares non-null ones
      /// through their own Equals.
      /// </summary>
      public bool Equals(FactoryData other) =>
        Equals(interstitialListener, other.interstitialListener) &&
        Equals(rewardedListener, other.rewardedListener) &&
        cfg.Equals(other.cfg) &&
        gender.Equals(other.gender) &&
        yearOfBirth.Equals(other.yearOfBirth);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        // A boxed FactoryData is unboxed and compared field by field. Any other type gives false.
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }

    /// <summary>
    /// Each listener event, except onExpire, gets a logging handler labelled with the ad kind and
    /// the event name. adLoadFailed also logs the status message it receives.
    /// </summary>
    static void setupDebugListeners(AdNetwork NETWORK, string prefix, LoopMeAdListener listener) {
      listener.adLoadSucceeded += logger0(NETWORK, $"{prefix} {nameof(listener.adLoadSucceeded)}");
      listener.adDismissed += logger0(NETWORK, $"{prefix} {nameof(listener.adDismissed)}");
      listener.adDisplayed += logger0(NETWORK, $"{prefix} {nameof(listener.adDisplayed)}");
      listener.adInteraction += logger0(NETWORK, $"{prefix} {nameof(listener.adInteraction)}");
      listener.adLoadFailed += message => log(NETWORK, $"{prefix} {nameof(listener.adLoadFailed)}", message);
      listener.adRewardActionCompleted += logger0(NETWORK, $"{prefix} {nameof(listener.adRewardActionCompleted)}");
      listener.userLeftApplication += logger0(NETWORK, $"{prefix} {nameof(listener.userLeftApplication)}");
    }
  }

  public class LoopMeAdListener : BaseAdListener {
    public event Action adRewardActionCompleted;
    public event Action adDisplayed;
    public event Action adDismissed;
    public event Action adInteraction;
    public event Action adLoadSucceeded;
    public event Act<string> adLoadFailed;
    public event Action userLeftApplication;
    public event Action onExpire;

    /// <summary>
    /// The base class receives the Java interface name, which is how the Java side delivers the
    /// callbacks below.
    /// </summary>
    public LoopMeAdListener() : base("com.lorvarel.loopme.IUnityAdListener") { }

    // These methods are called by the Java Loop Me UnityListener by invoking the listener. 
    [UsedImplicitly] void onAdRewardActionCompleted() => invoke(() => adRewardActionCompleted);
    [UsedImplicitly] void onAdDisplayed() => invoke(() => adDisplayed);
    [UsedImplicitly] void onAdDismissed() => invoke(() => adDismissed);
    [UsedImplicitly] void onAdInteraction() => invoke(() => adInteraction);
    [UsedImplicitly] void onAdLoadSucceeded() => invoke(() => adLoadSucceeded);
    /// <summary>
    /// The status message from Java is passed unchanged to the adLoadFailed subscribers.
    /// </summary>
    [UsedImplicitly] void onAdLoadFailed(string statusMessage) => invoke(() => adLoadFailed, statusMessage);
    [UsedImplicitly] void onUserLeftApplication() => invoke(() => userLeftApplication);
    [UsedImplicitly] void onAdExpire() => invoke(() => onExpire);
  }

  public static class LoopMeBridge {
    /// <summary>
    /// The Java class handle is created once, when LoopMeBridge is first accessed, and every
    /// LoopMeInterstitial uses it.
    /// </summary>
    public static readonly AndroidJavaClass klass = new AndroidJavaClass("com.lorvarel.loopme.UnityBridge");
  }

  public class LoopMeInterstitial : StandardInterstitial {
    /// <summary>
    /// This calls the static Java method createInterstitial with the app key and listener, and the
    /// resulting Java object becomes the StandardInterstitial's backing instance.
    /// </summary>
    public LoopMeInterstitial(string appKey, LoopMeAdListener listener)
    : base(Droid.csjo(LoopMeBridge.klass, "createInterstitial", appKey, listener)) {
    }
  }

  public class LoopMeSdkBinding {
    /// <summary>
    /// In the editor no Java class is loaded and jc stays null.
    /// </summary>
    static AndroidJavaClass jc = Application.isEditor ? null : new AndroidJavaClass("com.generated.loopme.LoopMeSdkBinding");
    
    readonly AndroidJavaObject jo;

    /// <summary>
    /// The Java activity object is passed in, not the C# wrapper, together with the consent flag.
    /// </summary>
    public static void setGdprConsent(Activity activity, bool userGaveConsent) =>
      jc.CallStatic("setGdprConsent", activity.java, userGaveConsent);
    
    public LoopMeSdkBinding() {}
  }
}

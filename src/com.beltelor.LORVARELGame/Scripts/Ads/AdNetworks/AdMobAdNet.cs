/*
 * Builds the Google Mobile Ads provider factory for Android and iPhone. The first lambda runs
 * once: it reads the config and consent, adds debug-console commands and returns a FactoryData.
 * The banner, interstitial and rewarded lambdas each receive that FactoryData. The SDK raises its
 * callbacks off the main thread, so every callback is moved onto it with ASync.OnMainThread before
 * it pushes load results into subjects or flips the shared disableSound ref. All ad requests go
 * through createRequest, so targeting, consent and content-rating flags are set in one place.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Concurrent;
using GoogleMobileAds.Api;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using GenerationAttributes;
using UnityEngine;
using Reward = GoogleMobileAds.Api.Reward;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// Has only static members; factory is the entry point and the rest are request, size and logging
  /// helpers shared by its lambdas.
  /// </summary>
  class AdMobAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// The Factory gets its lambdas in the order init, banner, interstitial, rewarded, and the init
    /// lambda's FactoryData is the data argument of the other three.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(AdNetwork NETWORK, Fn<LORVARELConfig, AdmobCfg> getCfg) { return (
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new [] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer },
        (initData) => {
          // getCfg picks this network's section out of the whole game config; the same cfg object
          // is used by the console and by every ad function.
          var cfg = getCfg(initData.cfg);
          // Consent is read once here and kept as a plain bool, so each request built later, from
          // the console or from the ad functions, sends the consent value from init time.
          var userHasConsented = initData.deps.targetingData.dataCollection.allowed();
          
          // Note: Please don't remove this line! If you do, Unity might strip Android
          // and IOs admob specific methods thus making all our magic crash at runtime.
          BannerView.LORVARELChanges();
          InterstitialAd.LORVARELChanges();
          RewardBasedVideoAd.LORVARELChanges();
          
          BannerView.LORVARELChangesDesignedForFamilies();
          InterstitialAd.LORVARELChangesDesignedForFamilies();
          RewardBasedVideoAd.LORVARELChangesDesignedForFamilies();
          
          GoogleMobileAds.Common.DummyClient.LORVARELChangesDesignedForFamilies();
          GoogleMobileAds.Android.BannerClient.LORVARELChangesDesignedForFamilies();
          GoogleMobileAds.Android.InterstitialClient.LORVARELChangesDesignedForFamilies();
          GoogleMobileAds.Api.RewardBasedVideoAd.LORVARELChangesDesignedForFamilies();
          GoogleMobileAds.Android.Utils.LORVARELChangesDesignedForFamilies();
          
            // Declared outside the onShow handler so it keeps its value across console openings;
            // rewarded logging is then attached at most once from the console, however often it is
            // shown.
            var rewardedLogged = false;
            // Runs on each console opening; every local declared inside is created again, so
            // console-chosen settings go back to their defaults each time the console is shown.
            DConsole.instance.onShow += dc => {
              var dcRegistrar = dc.registrarFor(NETWORK.ToString());
              dcRegistrar.register("Show config", () => cfg);
    
              // Read only when "Create Banner" runs, so a size picked after creating a banner has
              // no effect until the next create.
              var bannerSize = AdSize.Banner;
              foreach (var t in new[] {
                F.t("banner", AdSize.Banner),
                F.t("iab banner", AdSize.IABBanner),
                F.t("leaderboard", AdSize.Leaderboard),
                F.t("medium rectangle", AdSize.MediumRectangle),
                F.t("smart banner", AdSize.SmartBanner),
              }) dcRegistrar.register($"banner size={t._1}", () => bannerSize = t._2);
              // Also read only at create time; the "?" command reports the current choice.
              var bannerPosition = AdPosition.Top;
              dcRegistrar.register("Banner position?", () => bannerPosition);
              foreach (var p in EnumUtils.GetValues<AdPosition>()) dcRegistrar.register($"banner position={p}", () => bannerPosition = p);

              // These flags drive only the console's own requests; the ad functions below take the
              // same settings from cfg.
              var directedForChildren = false;
              dcRegistrar.register("For children?", () => directedForChildren);
              foreach (var b in DConsole.bools) dcRegistrar.register($"For children={b}", () => directedForChildren = b);

              var tagForChildrenUnderAge = false;
              dcRegistrar.register($"{nameof(tagForChildrenUnderAge)}?", () => tagForChildrenUnderAge);
              foreach (var b in DConsole.bools) dcRegistrar.register($"{nameof(tagForChildrenUnderAge)} = {b}", () => tagForChildrenUnderAge = b);

              var isDesignedForFamilies = false;
              dcRegistrar.register($"{nameof(isDesignedForFamilies)}?", () => isDesignedForFamilies);
              foreach (var b in DConsole.bools) dcRegistrar.register($"{nameof(isDesignedForFamilies)} = {b}", () => isDesignedForFamilies = b);

              // Starts as none, so no max_ad_content_rating extra is sent until a rating is
              // picked; "Clear" puts it back to none.
              var maxAdContentRating = F.none<AdmobCfg.MaxAdContentRating>();
              dcRegistrar.register($"{nameof(maxAdContentRating)}?", () => maxAdContentRating);
              dcRegistrar.register($"Clear {nameof(maxAdContentRating)}", () => maxAdContentRating = maxAdContentRating.none);
              foreach (var rating in EnumUtils.GetValues<AdmobCfg.MaxAdContentRating>()) {
                dcRegistrar.register($"{nameof(maxAdContentRating)} = {rating}", () => maxAdContentRating = rating.some());
              }
    
              // Holds the banner made by "Create Banner"; the typed Load/Show/Hide/Destroy
              // commands take the banner from this option, and Destroy sets it back to none after
              // destroying it.
              var banner = F.none<BannerView>();
              dcRegistrar.register("Create Banner", () => {
                var b = new BannerView(cfg.bannerId, bannerSize, bannerPosition).tap(
                  ad => registerBannerLogging(NETWORK, ad)
                );
                banner = b.some();
                return banner;
              });
              // The request is built when the command runs, using the console flags as they are at
              // that moment.
              dcRegistrar.register<BannerView>("Load Banner", () => banner, (b) =>
                b.LoadAd(
                  createBannerRequest(directedForChildren, userHasConsented, tagForChildrenUnderAge, maxAdContentRating).Build(),
                  isDesignedForFamilies
                )
              );
              dcRegistrar.register<BannerView>("Show Banner", () => banner, (b) => b.Show());
              dcRegistrar.register<BannerView>("Hide Banner", () => banner, (b) => b.Hide());
              dcRegistrar.register<BannerView>("Destroy Banner", () => banner, (b) => {
                b.Destroy();
                banner = banner.none;
              });
    
              // Works like the banner commands: the typed commands read the current interstitial
              // from this option.
              var interstitial = F.none<InterstitialAd>();
              dcRegistrar.register("Create Interstitial", () => {
                var i = new InterstitialAd(cfg.interstitialId).tap(ad => registerInterstitialLogging(NETWORK, ad));
                interstitial = i.some();
                return interstitial;
              });
              dcRegistrar.register<InterstitialAd>("Load Interstitial", () => interstitial, (i) =>
                i.LoadAd(
                  createRequest(directedForChildren, "interstitial", userHasConsented, tagForChildrenUnderAge, maxAdContentRating).Build(),
                  isDesignedForFamilies
                )
              );
              dcRegistrar.register<InterstitialAd, bool>("Has Interstitial?", () => interstitial, i => i.IsLoaded());
              dcRegistrar.register<InterstitialAd>("Show Interstitial", () => interstitial, i => i.Show());
              dcRegistrar.register<InterstitialAd>("Destroy Interstitial", () => interstitial, i => {
                i.Destroy();
                interstitial = interstitial.none;
              });
              
              // Unlike banners and interstitials, the rewarded ad unit id is passed on each LoadAd
              // call rather than at construction.
              RewardBasedVideoAd rewarded = RewardBasedVideoAd.Instance;
              var adUnitId = cfg.rewardedId;
              // Logging is attached only while ad network logging is on and it was not already
              // attached by an earlier console opening.
              if (LORVARELGame.adNetworkLogging.value && !rewardedLogged) {
                registerRewardedLogging(NETWORK, rewarded);
                rewardedLogged = true;
              }
              dcRegistrar.register("Load rewarded", () => rewarded.LoadAd(
                createRequest(directedForChildren, "rewarded", userHasConsented, tagForChildrenUnderAge, maxAdContentRating).Build(), adUnitId, isDesignedForFamilies
              ));
              dcRegistrar.register("Rewarded ready?", () => rewarded.IsLoaded());
              dcRegistrar.register("Show rewarded", () => rewarded.Show());
            };
            // Starts false. Interstitial and rewarded open and close callbacks set it to true and
            // back to false, and the signals built from it disable sounds and pause the timer.
            var disableSound = RxRef.a(false);
            var signals = AdNetworkSignals.disableSoundsAndPauseTimer(disableSound);
            // Only iPhone gets the sound and timer signals; on Android, disableSound still changes
            // but nothing in this provider reacts to it.
            return AdNetworkProviderHelpers.createData(
              new FactoryData(cfg, userHasConsented, disableSound), 
              Application.platform == RuntimePlatform.IPhonePlayer ? signals : AdNetworkSignals.empty
            );
        },
        (data, type) => {
          // Builds one banner per call; for example, type Top on a tablet gives a Leaderboard at
          // the top, and type Bottom gives a SmartBanner at the bottom.
          var adUnit = data.cfg.bannerId;
          var size = getBannerSize(type);
          var position = getBannerPosition(type);
          
          var bannerView = new BannerView(adUnit, size, position);
          // Receives one Ad or Fail per load attempt, fed by the two callbacks below.
          var cacheResult = new Subject<CacheResult>();

          if (LORVARELGame.adNetworkLogging.value) registerBannerLogging(NETWORK, bannerView);
          bannerView.OnAdLoaded += (sender, args) => ASync.OnMainThread(() => cacheResult.push(CacheResult.Ad));
          bannerView.OnAdFailedToLoad += (sender, args) => ASync.OnMainThread(() => cacheResult.push(CacheResult.Fail));
          
          // Hidden right after construction, so it becomes visible only through the show function
          // passed to bannerFns.
          bannerView.Hide();
          // bannerFns gets load, show and hide actions plus the result stream, with no function to
          // check for an ad on demand.
          return AdNetworkProviderHelpers.bannerFns(
            NETWORK,
            () => bannerView.LoadAd(
              createBannerRequest(data.cfg.childDirected, data.userHasConsented, data.cfg.tagForUnderAgeOfConsent, data.cfg.maxAdContentRating).Build(), 
              data.cfg.isDesignedForFamilies
            ),
            () => bannerView.Show(),
            () => bannerView.Hide(),
            cacheResult,
            F.none<CheckIfHasAdNow>()
          );
        },
        data => {
          // Each load attempt pushes either a GotAd carrying a show function or the general
          // failure into this stream.
          var cacheResult = new Subject<waterfall_controller.IAdStatus<ShowInterstitialFn>>();
          // Tracks the single InterstitialAd currently alive, because each load builds a fresh ad
          // object.
          var lastAd = F.none<InterstitialAd>();

          return new InterstitialFns(
          waterfall_controller.AdWaterfallInit.a<ShowInterstitialFn>(
            NETWORK,
            () => {
              // The previous ad is destroyed before its replacement is made, so at most one
              // interstitial object exists at a time.
              foreach (var old in lastAd) old.Destroy();
              var newAd = new InterstitialAd(data.cfg.interstitialId);
              lastAd = newAd.some();
              // The show function is built at load time but attaches its reporting handlers only
              // when it is called, then shows the ad and returns success at once, before the ad
              // has actually opened.
              newAd.OnAdLoaded += (sender, args) => ASync.OnMainThread(
                () => cacheResult.push(waterfall_controller.AdStatus<ShowInterstitialFn>.GotAd.a(
                  new ShowInterstitialFn(report => {
                    // SDK events map to report events: opening to Shown, closed to Closed, leaving
                    // the application to Clicked.
                    newAd.OnAdOpening += 
                      (o, eventArgs) => ASync.OnMainThread(() => report(AdEvent.Shown));
                    newAd.OnAdClosed += 
                      (o, eventArgs) => ASync.OnMainThread(() => report(AdEvent.Closed));
                    newAd.OnAdLeavingApplication += 
                      (o, eventArgs) => ASync.OnMainThread(() => report(AdEvent.Clicked));
                    newAd.Show();
                    return AdShowResult.success;
                  })
                ))
              );
              
              newAd.OnAdFailedToLoad += (sender, args) => ASync.OnMainThread(
                () => cacheResult.push(waterfall_controller.AdStatus<ShowInterstitialFn>.Failure.generalInstance)
              );
              // These sound handlers are attached at load time, apart from the report handlers, so
              // sound is cut while the ad is open whether or not the show function reported
              // anything.
              newAd.OnAdOpening += (sender, args) => ASync.OnMainThread(
                () => data.disableSound.value = true
              );
              newAd.OnAdClosed += (sender, args) => ASync.OnMainThread(
                () => data.disableSound.value = false
              );
  
              if (LORVARELGame.adNetworkLogging.value)
                registerInterstitialLogging(NETWORK, newAd);
              
              // LoadAd comes after every handler is attached, so the load callbacks already have
              // listeners when they fire.
              newAd.LoadAd(
                createRequest(data.cfg.childDirected, "interstitial", data.userHasConsented, data.cfg.tagForUnderAgeOfConsent, data.cfg.maxAdContentRating).Build(),
                data.cfg.isDesignedForFamilies
              );
            },
            cacheResult
          ));
        },
        data => {
          // All rewarded work goes through this one instance, and the handlers below are attached
          // each time this lambda runs.
          var instance = RewardBasedVideoAd.Instance;
          string adUnitId = data.cfg.rewardedId;
    
          if (LORVARELGame.adNetworkLogging.value)
            registerRewardedLogging(NETWORK, instance);

          instance.OnAdOpening +=
            (sender, args) => ASync.OnMainThread(() => data.disableSound.value = true);
          instance.OnAdClosed +=
            (sender, args) => ASync.OnMainThread(() => data.disableSound.value = false);
          
          // Receives Ad or Fail for each LoadAd, through the two callbacks below.
          var cacheResult = new Subject<CacheResult>();
          instance.OnAdLoaded += 
            (o, args) => ASync.OnMainThread(() => cacheResult.push(CacheResult.Ad));
          instance.OnAdFailedToLoad += 
            (o, args) => ASync.OnMainThread(() => cacheResult.push(CacheResult.Fail));
          
          return AdNetworkProviderHelpers.rewardedFns(
            NETWORK,
            () => instance.LoadAd(
              createRequest(data.cfg.childDirected, "rewarded", data.userHasConsented, data.cfg.tagForUnderAgeOfConsent, data.cfg.maxAdContentRating).Build(), 
              adUnitId, data.cfg.isDesignedForFamilies
            ),
            () => Future<bool>.async((p, f) => {
              // The future becomes true on a reward, and false when the ad closes or the user
              // leaves the app.
              EventHandler<Reward> onReward = (o, reward) => ASync.OnMainThread(() => p.complete(true));
              EventHandler<EventArgs> onClosed = (o, args) => ASync.OnMainThread(() => p.complete(false));
              EventHandler<EventArgs> onLeavingApp = (o, args) => ASync.OnMainThread(() => p.complete(false));
              instance.OnAdRewarded += onReward;
              instance.OnAdClosed += onClosed;
              instance.OnAdLeavingApplication += onLeavingApp;

              // Once the future completes, all three handlers are removed so a later show cannot
              // complete this promise.
              f.onComplete(_ => {
                instance.OnAdRewarded -= onReward;
                instance.OnAdClosed -= onClosed;
                instance.OnAdLeavingApplication -= onLeavingApp;
              });

              // Show is called only after the handlers are attached, so a reward that arrives
              // quickly is still caught.
              instance.Show();
            }),
            cacheResult,
            Option<CheckIfHasAdNow>.None
          );
        }
      )
    ); }
    
    /// <summary>
    /// Carries init results to every ad function; disableSound is one shared ref, so each function
    /// writes to the same value the iPhone signals read.
    /// </summary>
    struct FactoryData : IEquatable<FactoryData> {
      public readonly AdmobCfg cfg;
      public readonly bool userHasConsented;
      public readonly IRxRef<bool> disableSound;
      public FactoryData(AdmobCfg cfg, bool userHasConsented, IRxRef<bool> disableSound) {
        this.cfg = cfg;
        this.userHasConsented = userHasConsented;
        this.disableSound = disableSound;
      }
      public override string ToString() => $"FactoryData(cfg: {cfg}, userHasConsented: {userHasConsented}, disableSound: {disableSound})";
      /// <summary>
      /// A default-valued struct hashes to 0 instead of hashing its unset fields.
      /// </summary>
      public override int GetHashCode() => F.isNotDefault(this) ? F.intHashCode(cfg, userHasConsented, disableSound) : 0;
      public bool Equals(FactoryData other) => cfg.Equals(other.cfg) && userHasConsented.Equals(other.userHasConsented) && disableSound.Equals(other.disableSound);
      /// <summary>
      /// Boxed values are unboxed and compared field by field; any other type or null is not equal.
      /// </summary>
      public override bool Equals(object obj) => obj != null && obj is FactoryData && Equals((FactoryData) obj);
      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }
    
    /// <summary>
    /// Adds a logger for five banner events, each moved onto the main thread; only the load failure
    /// logs its message. The handlers are never removed, so they live as long as the banner.
    /// </summary>
    static void registerBannerLogging(
      AdNetwork network,
      BannerView bannerView
    ) {
      bannerView.OnAdFailedToLoad += (sender, args) =>
        ASync.OnMainThread(() => log(network, "BannerView.OnAdFailedToLoad", args.Message));
      bannerView.OnAdClosed += (sender, args) =>
        ASync.OnMainThread(() => log0(network, "BannerView.OnAdClosed"));
      bannerView.OnAdLeavingApplication += (sender, args) =>
        ASync.OnMainThread(() => log0(network, "BannerView.OnAdLeavingApplication"));
      bannerView.OnAdLoaded += (sender, args) => 
        ASync.OnMainThread(() => log0(network, "BannerView.OnAdLoaded"));
      bannerView.OnAdOpening += (sender, args) => 
        ASync.OnMainThread(() => log0(network, "BannerView.OnAdOpening"));
    }
    
    /// <summary>
    /// Same pattern as banner logging, for the five interstitial events.
    /// </summary>
    static void registerInterstitialLogging(
      AdNetwork network,
      InterstitialAd interstitialAd
    ) {
      interstitialAd.OnAdFailedToLoad += (sender, args) => ASync.OnMainThread(
        () => log(network, "InterstitialAd.OnAdFailedToLoad", args.Message)
      );
      interstitialAd.OnAdClosed += (sender, args) => ASync.OnMainThread(
        () => log0(network, "InterstitialAd.OnAdClosed")
      );
      interstitialAd.OnAdLeavingApplication += (sender, args) => ASync.OnMainThread(
        () => log0(network, "InterstitialAd.OnAdLeavingApplication")
      );
      interstitialAd.OnAdLoaded += (sender, args) => ASync.OnMainThread(
        () => log0(network, "InterstitialAd.OnAdLoaded")
      );
      interstitialAd.OnAdOpening += (sender, args) => ASync.OnMainThread(
        () => log0(network, "InterstitialAd.OnAdOpening")
      );
    }
    
    /// <summary>
    /// Logs the rewarded events; a reward logs its reward type, and a load failure logs its
    /// message.
    /// </summary>
    static void registerRewardedLogging(
      AdNetwork network,
      RewardBasedVideoAd rewardedAd
    ) {
      rewardedAd.OnAdFailedToLoad += (sender, args) => ASync.OnMainThread(
        () => log(network, "RewardBasedVideoAd.OnAdFailedToLoad", args.Message)
      );
      rewardedAd.OnAdClosed += (sender, args) => ASync.OnMainThread(
        () => log0(network, "RewardBasedVideoAd.OnAdClosed")
      );
      rewardedAd.OnAdLeavingApplication += (sender, args) => ASync.OnMainThread(
        () => log0(network, "RewardBasedVideoAd.OnAdLeavingApplication")
      );
      rewardedAd.OnAdLoaded += (sender, args) => ASync.OnMainThread(
        () => log0(network, "RewardBasedVideoAd.OnAdLoaded")
      );
      rewardedAd.OnAdRewarded += (sender, reward) => ASync.OnMainThread(
        () => log(network, "RewardBasedVideoAd.OnAdRewarded", reward.Type)
      );
    }

    /// <summary>
    /// Fixes the type label to "banner"; the label is used only in the debug log line.
    /// </summary>
    static AdRequest.Builder createBannerRequest(
      bool isChildDirected, bool userHasConsented, 
      bool tagForUnderAgeOfConsent,
      Option<AdmobCfg.MaxAdContentRating> maxAdContentRatingOpt
    ) => createRequest(isChildDirected, "banner", userHasConsented, tagForUnderAgeOfConsent, maxAdContentRatingOpt);

    /// <summary>
    /// Sets the extras in a fixed order, with the test devices last as the existing comment
    /// requires. For example, no rating, tag true and no consent gives
    /// tag_for_under_age_of_consent=true and npa=1.
    /// </summary>
    static AdRequest.Builder createRequest(
      bool childDirected, string type, 
      bool userHasConsented,
      bool tagForUnderAgeOfConsent,
      Option<AdmobCfg.MaxAdContentRating> maxAdContentRatingOpt
    ) {
      var builder = new AdRequest.Builder();
      
      // Loops over the Option, so the extra is added only when a rating is present.
      foreach (var rating in maxAdContentRatingOpt) {
        // I can't find a place where this constant is defined by admob...
        // https://developers.google.com/admob/unity/targeting#labeling_content_using_max_ad_content_rating
        builder.AddExtra("max_ad_content_rating", rating.toStr());
      }
      if (tagForUnderAgeOfConsent) {
        // https://support.google.com/admob/answer/3539587?hl=en#mix
        builder.AddExtra("tag_for_under_age_of_consent", "true");
      }
      
      // "0" is sent when the user has consented and "1" otherwise.
      builder.AddExtra("npa", userHasConsented ? "0" : "1");
      // Guarded so the log string is built only when debug logging is on.
      if (Log.d.isDebug()) Log.d.debug($"AdMob {type} TagForChildDirectedTreatment: " + childDirected);
      // Sent on every request, with either true or false.
      builder.TagForChildDirectedTreatment(childDirected);

      // THIS MUST ALWAYS BE LAST! otherwise Android crashes at runtime 
      // with java.util.concurrent.ExecutionException: java.lang.ClassCastException: org.json.JSONObject 
      builder.AddTestDevice("YOUR_TEST_DEVICE_ID_1");
      builder.AddTestDevice("YOUR_TEST_DEVICE_ID_2");
      return builder;
    }

    /// <summary>
    /// Only Top and Bottom are handled; any other type throws, so a new BannerCfg.Type also needs a
    /// case here and in getBannerPosition.
    /// </summary>
    static AdSize getBannerSize(BannerCfg.Type type) {
      // Top uses the wider Leaderboard on tablets and the standard Banner elsewhere.
      if (type == BannerCfg.Type.Top) return isTablet ? AdSize.Leaderboard : AdSize.Banner;
      if (type == BannerCfg.Type.Bottom) return AdSize.SmartBanner;
      throw new IllegalStateException("Unknown banner type: " + type);
    }

    /// <summary>
    /// Must handle the same types as getBannerSize, because the banner lambda calls both for the
    /// same type.
    /// </summary>
    static AdPosition getBannerPosition(BannerCfg.Type type) {
      if (type == BannerCfg.Type.Top) return AdPosition.Top;
      if (type == BannerCfg.Type.Bottom) return AdPosition.Bottom;
      throw new IllegalStateException("Unknown banner type: " + type);
    }
  }
}

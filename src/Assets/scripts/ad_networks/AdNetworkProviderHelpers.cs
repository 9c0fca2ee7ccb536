/*
 * Turns an ad SDK's load and show calls and its load results into the functions a waterfall
 * drives. Each adapter passes a stream of cache results, which `init` turns into ad statuses. The
 * show functions first ask an optional has-ad check and refuse with a failed check when it says
 * no. The async variants queue loading and showing until the SDK's functions arrive, and the
 * standard variants adapt common banner, interstitial and rewarded objects. Logging helpers and
 * debug console commands round it out.
 */
using System;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// How an ad network's SDK answered a request for an ad.
  public enum CacheResult : byte { Ad, Fail, NoFill, Expired }

  /// Asks the SDK whether it holds an ad right now.
  public delegate bool CheckIfHasAdNow();

  public struct BannerCacheAndShowFns {
    public readonly Action cache, show;
    public BannerCacheAndShowFns(Action cache, Action show) { this.cache = cache; this.show = show; }
  }

  public struct InterstitialCacheAndShowFns {
    public readonly Action cache;
    public readonly ShowInterstitialSimpleFn show;
    public InterstitialCacheAndShowFns(Action cache, ShowInterstitialSimpleFn show) { this.cache = cache; this.show = show; }
  }

  public struct RewardedCacheAndShowFns {
    public readonly Action cache;
    public readonly ShowRewardedSimpleFn show;
    public RewardedCacheAndShowFns(Action cache, ShowRewardedSimpleFn show) { this.cache = cache; this.show = show; }
  }

  public static class AdFetchReport_ {
    /// <summary>
    /// The returned report function sends each network's fetch state, tagged with this ad type, to
    /// analytics.
    /// </summary>
    public static AdFetchReport create(LORVARELAnalytics analytics, AdType type) =>
      (network, state) => analytics.report(new AE_LORVARELAds_AdFetch(network, type, state));
  }

  /// What the ad network adapters share: turning an SDK's load calls, show calls and load results into the
  /// waterfall's functions, and logging.
  public abstract class AdNetworkProviderHelpers {
    /// <summary>
    /// Uses empty signals for networks that send none.
    /// </summary>
    public static AdNetworkProvider.Factory<Data>.InitializerResult createData<Data>(Data data) =>
      createData(data, AdNetworkSignals.empty);

    public static AdNetworkProvider.Factory<Data>.InitializerResult createData<Data>(
      Data data, AdNetworkSignals signals
    ) => new AdNetworkProvider.Factory<Data>.InitializerResult(data, signals);

    /// The waterfall's part for one network: a fetch runs `beginCaching` (and gives an ad at once when
    /// `checkIfHasAdNow` says the SDK holds one); each cache result becomes the ad status `toStatus` makes.
    static AdWaterfallInit<A> init<A>(
      AdNetwork network, Action beginCaching, LORVARELLib.Reactive.IObservable<CacheResult> cacheResults,
      Option<CheckIfHasAdNow> checkIfHasAdNow, A ad
    ) {
      // One subject per network, fed for the rest of the run, since the subscription below is
      // never disposed.
      var statuses = new Subject<IAdStatus<A>>();
      // Every cache result, whenever it arrives, becomes a status and is pushed; the waterfall
      // decides whether it applies to the network's current state.
      cacheResults.subscribe(NeverDisposeDisposableTracker.instance, result => statuses.push(toStatus(result, ad)));
      return new AdWaterfallInit<A>(network, () => {
        beginCaching();
        // An SDK may already hold an ad and send no new load result, so the check ends the fetch
        // at once with the same ad object. When the check is None, this never happens.
        if (checkIfHasAdNow.exists(check => check())) statuses.push(AdStatus<A>.GotAd.a(ad));
      }, statuses);
    }

    static IAdStatus<A> toStatus<A>(CacheResult result, A ad) {
      switch (result) {
        case CacheResult.Ad: return AdStatus<A>.GotAd.a(ad);
        case CacheResult.NoFill: return AdStatus<A>.Failure.noFillInstance;
        case CacheResult.Expired: return AdStatus<A>.AdExpired.instance;
        // `Fail`, and any value not listed above, becomes the general failure, which the waterfall
        // reports as a fail rather than a no fill.
        default: return AdStatus<A>.Failure.generalInstance;
      }
    }

    /// Fails the check when `checkIfHasAdNow` says the SDK has no ad to show.
    static bool failsCheck(AdNetwork network, Option<CheckIfHasAdNow> checkIfHasAdNow) {
      // Without a check function a show is never refused; only a check that returns false refuses
      // it.
      if (!checkIfHasAdNow.exists(check => !check())) return false;
      Log.d.warn($"{network}: asked to show an ad, but the SDK has none");
      return true;
    }

    public static BannerFns bannerFns(
      AdNetwork network, Action beginCaching, Action show, Action hide,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResults, Option<CheckIfHasAdNow> checkIfHasAdNowFn
    ) => new BannerFns(init(network, beginCaching, cacheResults, checkIfHasAdNowFn, new BannerShowHideFns(() => {
      // A refused show returns failCheck without calling the SDK.
      if (failsCheck(network, checkIfHasAdNowFn)) return AdShowResult.failCheck;
      show();
      return AdShowResult.success;
    }, hide)));

    public static InterstitialFns interstitialFns(
      AdNetwork network, Action beginCaching, ShowInterstitialSimpleFn showInterstitialSimple,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResults, Option<CheckIfHasAdNow> checkIfHasAdNowFn
    ) => new InterstitialFns(init(network, beginCaching, cacheResults, checkIfHasAdNowFn, new ShowInterstitialFn(report => {
      if (failsCheck(network, checkIfHasAdNowFn)) return AdShowResult.failCheck;
      showInterstitialSimple(report);
      return AdShowResult.success;
    })));

    /// <summary>
    /// Each rewarded show makes a fresh future through `createShowRewarded`, which resolves to
    /// whether the ad was watched; a refused check gives a FailCheck result that holds no future.
    /// </summary>
    public static RewardedFns rewardedFns(
      AdNetwork network, Action beginCaching, ShowRewardedSimpleFn createShowRewarded,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResults, Option<CheckIfHasAdNow> checkIfHasAdNowFn
    ) => new RewardedFns(init(network, beginCaching, cacheResults, checkIfHasAdNowFn, new ShowRewardedFn(() =>
      failsCheck(network, checkIfHasAdNowFn)
        ? new AdShowResult<Future<bool>>(AdShowFailure.FailCheck)
        : new AdShowResult<Future<bool>>(createShowRewarded())
    )));

    /// For SDKs that start up asynchronously: caching and showing wait for `fns`.
    public static BannerFns bannerFnsAsync(
      AdNetwork network, LORVARELLib.Reactive.IObservable<CacheResult> cacheResults,
      Option<Future<CheckIfHasAdNow>> checkIfHasAdNowFn, Future<BannerCacheAndShowFns> fns, Action hide
    ) => bannerFns(
      network, () => fns.onComplete(f => f.cache()), () => fns.onComplete(f => f.show()), hide,
      cacheResults, ready(checkIfHasAdNowFn)
    );

    /// <summary>
    /// Caching and showing are hooked onto `fns` with onComplete, so calls made before the SDK is
    /// up run once the future completes.
    /// </summary>
    public static InterstitialFns interstitialFnsAsync(
      AdNetwork network, LORVARELLib.Reactive.IObservable<CacheResult> cacheResults,
      Option<Future<CheckIfHasAdNow>> checkIfHasAdNowFn, Future<InterstitialCacheAndShowFns> fns
    ) => interstitialFns(
      network, () => fns.onComplete(f => f.cache()), report => fns.onComplete(f => f.show(report)),
      cacheResults, ready(checkIfHasAdNowFn)
    );

    /// <summary>
    /// Show is chained onto `fns` with flatMap, so the returned future completes only after the SDK
    /// is up and then the ad's own future completes.
    /// </summary>
    public static RewardedFns rewardedFnsAsync(
      AdNetwork network, LORVARELLib.Reactive.IObservable<CacheResult> cacheResults,
      Option<Future<CheckIfHasAdNow>> checkIfHasAdNowFn, Future<RewardedCacheAndShowFns> fns
    ) => rewardedFns(
      network, () => fns.onComplete(f => f.cache()), () => fns.flatMap(f => f.show()),
      cacheResults, ready(checkIfHasAdNowFn)
    );

    /// Until the SDK has started, it has no ad.
    static Option<CheckIfHasAdNow> ready(Option<Future<CheckIfHasAdNow>> check) =>
      check.map(f => new CheckIfHasAdNow(() => f.value.exists(c => c())));

    /// <summary>
    /// Standard banners have no has-ad check, so their shows are never refused.
    /// </summary>
    public static BannerFns standardBannerFns(
      AdNetwork network, IStandardBanner banner, LORVARELLib.Reactive.IObservable<CacheResult> cacheResults
    ) => bannerFns(network, banner.load, banner.show, banner.hide, cacheResults, Option<CheckIfHasAdNow>.None);

    public static InterstitialFns standardInterstitialFns(
      AdNetwork network, IStandardInterstitial interstitial,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResults, SingleSubscriberAdEventListeners events = null
    ) => interstitialFns(network, interstitial.load, report => {
      // The report is subscribed before showing so that events raised by the show call itself
      // reach it; with no events object, nothing is reported.
      events?.subscribe(report);
      interstitial.show();
    }, cacheResults, F.some<CheckIfHasAdNow>(() => interstitial.ready));

    public static RewardedFns standardRewardedFns(
      AdNetwork network, IStandardRewarded rewarded, LORVARELLib.Reactive.IObservable<CacheResult> cacheResults
    ) => rewardedFns(network, rewarded.load, () => Future<bool>.async((p, f) => {
      // tryComplete lets only the first adWatched decide the result; later ones do nothing.
      Action<bool> onWatched = watched => p.tryComplete(watched);
      rewarded.adWatched += onWatched;
      // The handler is removed once the future completes, so a later show of the same ad can't
      // touch this future.
      f.onComplete(_ => rewarded.adWatched -= onWatched);
      rewarded.show();
    }), cacheResults, F.some<CheckIfHasAdNow>(() => rewarded.ready));

    /// A screen of 7 inches or more across.
    protected static bool isTablet {
      get {
        // Diagonal in pixels divided by dots per inch. Example: 1080×1920 at 400 dpi gives about
        // 2203 / 400 ≈ 5.5 inches, which is not a tablet.
        var inches = Math.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
        // A dpi of 0 counts as not a tablet, whatever the division gave.
        return Screen.dpi > 0 && inches >= 7;
      }
    }

    public static void log(AdNetwork network, string message, object value) =>
      Log.d.debug($"{network}| {message}: {value}");
    public static void log0(AdNetwork network, string message) => Log.d.debug($"{network}| {message}");

    public static Action logger0(AdNetwork network, string message) => () => log0(network, message);
    public static Action<A> logger<A>(AdNetwork network, string message) => a => log(network, message, a);
    /// <summary>
    /// Same as `logger`, but as an Act delegate.
    /// </summary>
    public static Act<A> loggerAct<A>(AdNetwork network, string message) => a => log(network, message, a);

    /// <summary>
    /// Load, show and hide do nothing until "create" has run; running create again replaces the
    /// held banner.
    /// </summary>
    public static void registerBannerDConsole(DConsoleRegistrar reg, string name, Fn<IStandardBanner> create) {
      var banner = Option<IStandardBanner>.None;
      reg.register($"{name}: create", () => banner = create().some());
      reg.register($"{name}: load", () => { foreach (var b in banner) b.load(); });
      reg.register($"{name}: show", () => { foreach (var b in banner) b.show(); });
      reg.register($"{name}: hide", () => { foreach (var b in banner) b.hide(); });
    }

    public static void registerInterstitialDConsole(DConsoleRegistrar reg, string name, Fn<IStandardInterstitial> create) {
      var ad = Option<IStandardInterstitial>.None;
      reg.register($"{name}: create", () => ad = create().some());
      reg.register($"{name}: load", () => { foreach (var a in ad) a.load(); });
      // Gives None before create, otherwise whether the interstitial is ready.
      reg.register($"{name}: ready?", () => ad.map(a => a.ready));
      reg.register($"{name}: show", () => { foreach (var a in ad) a.show(); });
    }
  }
}

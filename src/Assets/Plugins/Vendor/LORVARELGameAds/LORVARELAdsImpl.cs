/*
 * Builds one ad provider per factory, copies each provider's banner, interstitial and rewarded
 * function sets into per-network dictionaries, and passes those dictionaries to a controller
 * factory that returns the waterfall controllers. Every show request goes the same way: check the
 * current OperationMode, ask the controller to retrieve an ad, run the ad's show function, report
 * to analytics, and later call consumed() on the ad. Reactive refs record which network is showing
 * each format. They drive the UI-input signal and the info overlay text. Interstitials are also
 * rate-limited by lastInterstitialTime plus a configured cooldown, and a debug console exposes the
 * same paths by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.InfoOverlay;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Threads;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.dispose;
using GenerationAttributes;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.LORVARELGameAds {
  public class LORVARELAdsImpl : LORVARELAds, RewardedAds {
    /// <summary>
    /// Builds the overlay code for one format: the network's enum value cast to ushort, followed by
    /// the postfix. A network whose value is 3 with postfix "b" gives "3b". The result is None when
    /// nothing of that format is showing.
    /// </summary>
    static Option<string> adNetworkCode(Option<AdNetwork> ad, 
      string postfix
    ) => ad.map(a => $"{(ushort)a}{postfix}");

    /// <summary>
    /// These postfixes tell banner, interstitial and rewarded entries apart in the overlay text.
    /// </summary>
    const string bannerPostfix = "b",
                 interstitialPostfix = "i",
                 rewardedPostfix = "r";

    readonly LORVARELAdsControllers controllers;
    readonly int cooldownBetweenInterstitials;
    readonly LORVARELAnalytics analytics;
    /// <summary>
    /// Holds Some(network) while an ad of this format is on screen. It is set before the show call
    /// and cleared either by the delayed consume (interstitial) or when the rewarded future
    /// completes.
    /// </summary>
    readonly IRxRef<Option<AdNetwork>> interstitialShowing;
    readonly IRxRef<Option<AdNetwork>> rewardedShowing;
    /// <summary>
    /// Time.time truncated to whole seconds at the last forced interstitial. The constructor seeds
    /// it so the first interstitial is gated by the configured first delay.
    /// </summary>
    int lastInterstitialTime;

    [PublicAPI] public AdNetworkSignals signals { get; }
    [PublicAPI] public Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    public IRxVal<bool> rewardedAdAvailable { get; }
    [NotNull] public IRxRef<OperationMode> mode { get; }
    [PublicAPI] public IRxVal<Option<AdNetwork>> bannerShowing { get; }
    /// <summary>
    /// setup adds every provider's network here, even one that supplies none of the three formats.
    /// </summary>
    readonly HashSet<AdNetwork> initializedNetworks = new HashSet<AdNetwork>();
    /// <summary>
    /// setup fills these dictionaries before the controllers are created, and they are handed to
    /// the controller factory as they are.
    /// </summary>
    readonly IDictionary<AdNetwork, LazyVal<BannerFns>> bannerFns = 
      new Dictionary<AdNetwork, LazyVal<BannerFns>>();
    readonly IDictionary<AdNetwork, LazyVal<InterstitialFns>> interstitialFns = 
      new Dictionary<AdNetwork, LazyVal<InterstitialFns>>();
    readonly IDictionary<AdNetwork, LazyVal<RewardedFns>> rewardedFns = 
      new Dictionary<AdNetwork, LazyVal<RewardedFns>>();

    /// <summary>
    /// The banner currently shown. bannerShowing is derived from it, and hideBanner hides, consumes
    /// and clears it.
    /// </summary>
    readonly IRxRef<Option<AdWaterfallController.Ad<BannerShowHideFns>>> activeBanner =
      RxRef.a(F.none<AdWaterfallController.Ad<BannerShowHideFns>>());

    public IDisposableTracker tracker { get; } = new DisposableTracker();

    /// <summary>
    /// Per-player persisted counters. Each successful view increments one, and the new total goes
    /// into the AdView analytics event.
    /// </summary>
    readonly PrefVal<int> interstitialsWatched = PrefVal.player.integer("interstitials-watched", 0);
    readonly PrefVal<int> rewardedAdsWatched = PrefVal.player.integer("rewarded-watched", 0);
    readonly PrefVal<int> bannersWatched = PrefVal.player.integer("banners-watched", 0);

    /// <summary>
    /// Defers creation of the lazy init until the first fetch request. If forcing the lazy value
    /// throws, initFailed latches to true, and every later fetch only pushes a general failure
    /// status without retrying init. The returned status stream merges these manual failures with
    /// the init's own adStatusChanged.
    /// </summary>
    public static AdWaterfallInit<A> unlazyfy<A>(
      AdNetwork network, LazyVal<AdWaterfallInit<A>> initLazy, ILog log
    ) {
      var initFailed = RxRef.a(false);
      var failureEventSource = new Subject<IAdStatus<A>>();

      // Stays empty until the lazy future completes, then switches to the completed init's
      // adStatusChanged stream.
      var initStatusPipe = initLazy.asFuture().toRxVal().flatMap(
        opt => opt.fold(
          Observable.empty<IAdStatus<A>>(), a => a.adStatusChanged
        )
      );

      return new AdWaterfallInit<A>(
        network,  
        () => {
          // Init is forced at most while it has neither failed nor completed; forSideEffects only
          // forces the lazy value.
          if (!initFailed.value && !initLazy.isCompleted) {
            try { initLazy.strict.forSideEffects(); }
            catch (Exception ex) {
              log.error($"Error while initializing {network} {typeof(AdWaterfallInit<A>)}", ex);
              initFailed.value = true;
            }
          }
          // A failure, now or latched earlier, is reported as a status and startFetch is skipped.
          if (initFailed.value) {
            failureEventSource.push(AdStatus<A>.Failure.generalInstance);
            return;
          }
          // A failing startFetch is not latched, so the next fetch request tries again.
          try { initLazy.strict.startFetch(); }
          catch (Exception ex) {
            log.error($"Error while starting fetch for {network} {typeof(AdWaterfallInit<A>)}", ex);
            failureEventSource.push(AdStatus<A>.Failure.generalInstance);
          }
        },
        failureEventSource.join(initStatusPipe)
      );
    }

    /// <summary>
    /// The order of the phases matters: providers must exist before setup fills the function
    /// dictionaries, and the controllers are built from those dictionaries. Signals, offerwall and
    /// rewardedAdAvailable then read the providers and controllers. Each phase runs inside its own
    /// timing frame scope.
    /// </summary>
    public LORVARELAdsImpl(
      LORVARELConfig config, LORVARELAnalytics analytics, AdTargetingData targetingData,
      OperationMode initialMode, LazyVal<LORVARELAdNetBannerAdView> bannerAdView, 
      LazyVal<LORVARELAdNetInterstitialAdView> interstitialAdView,
      ITiming timing,
      Fn<LORVARELAdsControllersArgs, LORVARELAdsControllers> createControllers
    ) {
      AdNetworkProvider.FactoryInitDependencies initDeps;
      using (timing.frameScope("init")) {
        this.analytics = analytics;
        mode = RxRef.a(initialMode);
        // Switching to a mode that disallows banners hides and consumes any banner on screen right
        // away.
        mode.subscribe(tracker, newMode => {
          if (Log.d.isDebug()) Log.d.debug($"{nameof(LORVARELAds)} switching to {newMode}");
          if (!newMode.showBanner()) hideBanner();
        });

        bannerShowing = activeBanner.map(opt => opt.map(cr => cr.network));
        interstitialShowing = RxRef.a(F.none<AdNetwork>());
        rewardedShowing = RxRef.a(F.none<AdNetwork>());
        initDeps = new AdNetworkProvider.FactoryInitDependencies(
          config, analytics, targetingData, tracker, bannerAdView, interstitialAdView
        );
      }

      // PROVIDERS
      IAdNetworkProvider[] providers;
      using (timing.frameScope("provider create")) {
        providers = AdNetworkProvider.factories.collect(f => {
          using (timing.frameScope(f.adNetwork.name())) return f.create(initDeps, timing);
        }).ToArray();
      }

      // SETUP
      using (timing.frameScope("provider setup")) {
        foreach (var provider in providers)
          using (timing.frameScope(provider.network.name())) setup(provider);
      }

      // CONTROLLERS
      using (timing.frameScope("controllers")) {
        controllers = createControllers(new LORVARELAdsControllersArgs(
          config, timing, analytics, bannerFns, interstitialFns, rewardedFns
        ));
      }

      // SIGNALS
      using (timing.frameScope("signals")) {
        // Combines the signals of all providers into one value.
        var baseSignals = AdNetworkSignalsExts.fold(
          providers.Select(p => p.signals).ToArray()
        );
        // Adds a signal that asks for UI input to be disabled with a spinner while a rewarded ad
        // is showing and is not rendered by Unity. The three other signals contribute a constant
        // false.
        signals = AdNetworkSignalsExts.fold(new[] {
          baseSignals,
          new AdNetworkSignals(
            rewardedShowing.zip(
              baseSignals.adRenderedByUnity, (showing, adRenderedByUnity) => 
                showing.isSome && !adRenderedByUnity 
                  ? AdNetworkSignals.DisableUIInput.WithSpinner
                  : AdNetworkSignals.DisableUIInput.False
            ),
            RxVal.cached(false), RxVal.cached(false), RxVal.cached(false)
          )
        });
      }

      // OFFERWALL
      using (timing.frameScope("offerwall")) {
        // Maps network to offerwall functions for the providers that declare an offerwall.
        // ToDictionary throws if two such providers share a network.
        var offerwallProviders = (
          from p in providers
          select p.offerwall.map(fns => F.t(p.network, fns))
        ).collect(_ => _).ToDictionary(t => t._1, t => t._2);
        // The config picks a random offerwall type. If no provider supplies it, an error is logged
        // and offerwall stays None.
        offerwall = config.offerwalls.randomType.flatMap(type => {
          if (Log.d.isDebug()) Log.d.debug($"Offerwall {type} selected.");
          var opt = offerwallProviders.get(type);
          if (opt.isNone) Log.d.error(
            $"{type} offerwall selected from config, but it doesn't declare offerwall support!"
          );
          return opt;
        });
      }

      // MISC
      using (timing.frameScope("misc")) {
        // True only when the mode allows rewarded ads and the controller has one ready. Without a
        // rewarded controller it is constantly false.
        rewardedAdAvailable = controllers.rewarded.fold(
          RxVal.cached(false),
          r => mode.zip(r.hasAd, 
            (mode, hasAd) => mode.showRewarded() && hasAd
          )
        );

        // Seeding with firstInterstitialDelay minus the cooldown makes the first allowed time
        // equal the first delay. With a delay of 60 and a cooldown of 30, last = 30 and next = 30
        // + 30 = 60. Without interstitial config, int.MinValue plus a cooldown of 0 never blocks.
        lastInterstitialTime = config.interstitials.fold(int.MinValue,
          a => a.firstInterstitialDelay - a.cooldownBetweenInterstitials
        );
        cooldownBetweenInterstitials = config.interstitials.fold(0,
          a => a.cooldownBetweenInterstitials
        );
      }

      // INFO OVERLAY
      using (timing.frameScope("info overlay")) {
        // Builds comma-joined codes from the three showing refs; with banner 3 and interstitial 5
        // showing, for example, the text is "3b,5i". A None result hides the overlay.
        var showingTextOpt = bannerShowing.zip(interstitialShowing, rewardedShowing,
          (b, i, r) => adNetworkCode(b, bannerPostfix)
              .join(adNetworkCode(i, interstitialPostfix), (s1, s2) => $"{s1},{s2}")
              .join(adNetworkCode(r, rewardedPostfix), (s1, s2) => $"{s1},{s2}")
        );
        var nativeOverlay = InfoOverlay.InfoOverlay.instance;
        showingTextOpt.subscribe(
          tracker, textOpt => textOpt.voidFold(
            nativeOverlay.hideInfo, nativeOverlay.showInfo
          )
        );
      }

      // DCONSOLE
      using (timing.frameScope("DConsole")) registerToDConsole(providers);
    }

    /// <summary>
    /// The registrations run inside the console's onShow handler, so they happen every time the
    /// console opens.
    /// </summary>
    void registerToDConsole([NotNull] IAdNetworkProvider[] providers) {
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor(nameof(LORVARELAds));
        // For each factory, lists the AdType values its supports predicate accepts.
        r.register("Available ad types", () => AdNetworkProvider.factories.Select(f => {
          var supportedTypes = EnumUtils.GetValues<AdType>()
            .Where(f.supports).mkStringEnum();
          return $"{f.adNetwork} [supported={supportedTypes}]";
        }).asDebugString());

        void registerProviders(string name, Func<IAdNetworkProvider, bool> predicate) =>
          r.register($"Show {name} providers", () =>
            providers.Where(predicate).Select(p => p.network).ToArray().asDebugString(false, false)
          );

        registerProviders("all", _ => true);
        registerProviders("banner", p => p.bannerFns.isSome);
        registerProviders("interstitial", p => p.interstitialFns.isSome);
        registerProviders("rewarded", p => p.rewardedFns.isSome);
        registerProviders("offerwall", p => p.offerwall.isSome);
        r.register<OperationMode>("Show Mode", () => mode.value);

        r.register(
          "showInterstitial", () => showInterstitial("DConsole")
        );
        r.register(
          "forceShowInterstitial", () => forceShowInterstitial("DConsole")
        );
        // Logs whether the video was watched once its future completes, then returns the same
        // result.
        r.register("showRewarded", () => {
          var res = showRewarded("DConsole");
          foreach (var res2 in res) res2.videoWatched.onComplete(
            completed => Log.d.debug($"Show Rewarded {res2.network} watched {completed}")
          );
          return res;
        });
        r.register("showBanner", () => showBanner("DConsole"));

        // An offerwall is either game-handled, with ready state and show, or SDK-handled, with
        // enable and disable.
        void registerOffwall(LorvarelOfferwall ow, string type) {
          ow.fns.voidFold(gameHandled => {
            r.register($"[Game] {type} offerwall ready?", () => gameHandled.isReady.value);
            r.register($"[Game] {type} offerwall show", gameHandled.show);
          }, sdkHandled => {
            r.register($"[SDK] Enable {type} offerwall", sdkHandled.enable);
            r.register($"[SDK] Disable {type} offerwall", sdkHandled.disable);
          });
        }
        // Calling strict forces the lazy offerwall to be created when the console opens.
        multipleRegisterDConsole(
          providers, p => p.offerwall.isSome, 
          p => registerOffwall(p.offerwall.get.strict, p.network.ToString())
        );

        // The console passes an event reporter that does nothing, so no InterstitialDisplayed
        // analytics is sent from here.
        foreach (var ctrl in controllers.interstitial) dcAdNetworkWaterfall(
          "Interstitial", r, ctrl, a => a(new ReportAdEvents(evt => { }))
        );
        foreach (var ctrl in controllers.rewarded) dcAdNetworkWaterfall(
          "Rewarded", r, ctrl, a => a()
        );
        foreach (var ctrl in controllers.banner) dcAdNetworkWaterfall(
          "Banner", r, ctrl, a => a.show(),
          F.t("hide", (Act<BannerShowHideFns>) (a => a.hide())).some()
        );
      };
    }

    /// <summary>
    /// lastLocalConsume is captured by all the closures registered in one call, so retrieve, run,
    /// the optional run2 action (such as hide) and consumed all act on the same ad retrieved from
    /// the console.
    /// </summary>
    static void dcAdNetworkWaterfall<A>(
      string name, DConsoleRegistrar r, IAdWaterfallController<A> ctrl, Act<A> run,
      Option<Tpl<string, Act<A>>> run2 = default(Option<Tpl<string, Act<A>>>)
    ) {
      var lastLocalConsume = Option<AdWaterfallController.Ad<A>>.None;
      r.register($"{name} ctrl last retrieved ad", () => ctrl.lastRetrievedAd);
      r.register($"{name} ctrl last consumed ad", () => ctrl.lastConsumedAd);
      r.register($"{name} states", ctrl.debugState);
      r.register($"{name} adNetStates", () => 
        ctrl.debugAdNetStates.asDebugString()
      );
      
      r.register($"{name} {nameof(lastLocalConsume)}", () => lastLocalConsume);
      r.register($"{name} has ad", () => ctrl.hasAd);
      r.register($"{name} {nameof(ctrl.retrieveAd)}", 
        () => lastLocalConsume = ctrl.retrieveAd()
      );
      r.register($"{name} run {nameof(lastLocalConsume)}", () => {
        foreach (var cr in lastLocalConsume) run(cr.value);
      });
      foreach (var t in run2) r.register(
        $"{name} {t._1} {nameof(lastLocalConsume)}", () => {
          foreach (var cr in lastLocalConsume) t._2(cr.value);
        }
      );
      r.register($"{name} consumed {nameof(lastLocalConsume)}", () => {
        foreach (var cr in lastLocalConsume) cr.consumed();
      });
    }

    static void multipleRegisterDConsole<A>(
      IEnumerable<A> items, Func<A, bool> predicate, Act<A> register
    ) {
      foreach (var item in items.Where(predicate)) register(item);
    }

    [PublicAPI]
    public bool networkInitialized(AdNetwork network) => initializedNetworks.Contains(network);

    /// <summary>
    /// Later providers with the same network overwrite earlier dictionary entries; only the formats
    /// a provider supplies are stored.
    /// </summary>
    void setup(IAdNetworkProvider provider) {
      foreach (var bnr in provider.bannerFns) {
        bannerFns[provider.network] = bnr;
        if (Log.d.isDebug()) Log.d.debug($"{provider.network} banners initialized.");
      }
      foreach (var interstitial in provider.interstitialFns) {
        interstitialFns[provider.network] = interstitial;
        if (Log.d.isDebug()) Log.d.debug($"{provider.network} interstitials initialized.");
      }
      foreach (var rewarded in provider.rewardedFns) {
        rewardedFns[provider.network] = rewarded;
        if (Log.d.isDebug()) Log.d.debug($"{provider.network} rewarded initialized.");
      }

      initializedNetworks.Add(provider.network);
    }

    /// <summary>
    /// Requires both a banner-capable mode and a ready ad; without a banner controller it is false.
    /// </summary>
    public bool bannerLoaded 
      => mode.value.showBanner() && controllers.banner.fold(
        false, w => w.hasAd.value
      );

    // Needs to handle simplified mode also
    public Option<AdNetwork> showBanner(string analyticsScreenName) {
      // Hiding first keeps at most one banner active, and the previous one is consumed.
      hideBanner();
      if (!mode.value.showBanner()) {
        if (Log.d.isDebug()) Log.d.debug(
          $"Banner not shown, because ads are in {mode.value}"
        );
        
        return Option<AdNetwork>.None;
      }

      // Returns None when there is no banner controller. When retrieveAd yields nothing, TryShowAd
      // is still reported with an empty fill.
      return controllers.banner.flatMap(ctrl => {
        var ad = ctrl.retrieveAd();
        var tplOpt = ad.map(cr => {
          var adShowResult = cr.value.show();
          activeBanner.value = cr.some();
          return F.t(cr.network, adShowResult);
        });

        reportToAnalytics(AdFormat.Banner, analyticsScreenName, tplOpt);

        return tplOpt.map(tpl => {
          var (network, adShowResult) = tpl;
          // Only a Right show result counts as a view. reportToAnalytics passes the Left value
          // through as the fill outcome.
          if (adShowResult.result.isRight) {
            reportAdView(network, AdFormat.Banner, analyticsScreenName, bannersWatched);
          }
          return network;
        });
      });
    }

    public void hideBanner() {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(hideBanner)}: {nameof(activeBanner)}={activeBanner}");
      // Runs at most once, since activeBanner is an Option.
      foreach (var v in activeBanner.value) {
        v.value.hide();
        v.consumed();
        activeBanner.value = activeBanner.value.none;
      }
    }

    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) {
      if (!mode.value.showRewarded()) {
        if (Log.d.isDebug()) Log.d.debug(
          $"Rewarded not shown, because ads are in {mode.value}"
        );
        return F.none<RewardedAdResult>();
      }

      // Marks the network as showing before calling the ad's show function, then waits on its
      // result future.
      return controllers.rewarded.flatMap(ctrl => {
        var ad = ctrl.retrieveAd();
        var tplOpt = ad.map(cr => {
          rewardedShowing.value = cr.network.some();
          var adShowResult = cr.value();

          var timeout = 10.seconds();
          // A result with no future counts as not watched. The 10-second timeout is measured on
          // TimeContext.realTimeButPauseWhenAdIsShowing.
          var future = adShowResult.result.getOrElse(Future.successful(false))
          .timeout(
            timeout, 
            TimeContext.realTimeButPauseWhenAdIsShowing
          );

          // After ad is shown, we don't know if it fullfilled its
          // task or not, as "ad view" callbacks won't fire, so this is best
          // we can do to be notified about that.
          future.onComplete(e => {
            rewardedShowing.value = F.none<AdNetwork>();

            // On timeout the ad is consumed at once. On completion a full view is counted, the
            // incentivized view is always reported, and consumption happens 5 seconds later.
            e.voidFold(
              _ => {
                Log.d.error($"Rewarded show timeout ({timeout}) for network {cr.network}");
                consumeAd(cr);
              },
              fullView => {
                if (fullView)
                  reportAdView(cr.network, AdFormat.Rewarded, analyticsScreenName, rewardedAdsWatched);
                analytics.report(new AE_LORVARELAds_IncentivizedView(cr.network, fullView, analyticsScreenName));

                consumeAdDelayed(cr);
              }
            );
          });

          // A timeout becomes false, so callers always get a boolean.
          var fullViewFuture = future.map(e => e.getOrElse(false));

          return F.t(cr.network, adShowResult, fullViewFuture);
        });

        reportToAnalytics(AdFormat.Rewarded, analyticsScreenName,
          tplOpt.map(tpl => F.t(tpl._1, tpl._2))
        );

        return tplOpt.map(tpl => new RewardedAdResult(tpl._1, tpl._3));
      });
    }

    /// <summary>
    /// Cooldown gate: with last = 100, cooldown = 30 and now = 120, next is 130 and the call
    /// returns None.
    /// </summary>
    public Option<AdNetwork> showInterstitial(string analyticsScreenName) {
      if (!mode.value.showInterstitial()) {
        if (Log.d.isDebug()) Log.d.debug(
          $"Interstitial not shown at {lastInterstitialTime}, because ads are in {mode.value}"
        );
        return F.none<AdNetwork>();
      }

      var next = lastInterstitialTime + cooldownBetweenInterstitials;
      var now = (int) Time.time;
      if (now < next) {
        if (Log.d.isDebug()) Log.d.debug($"Last interstitial shown at {lastInterstitialTime}, now is {now}, needed at least {next}");
        return F.none<AdNetwork>();
      }
      return forceShowInterstitial(analyticsScreenName);
    }

    /// <summary>
    /// Checks neither the mode nor the cooldown; showInterstitial and the console's force command
    /// both end up here.
    /// </summary>
    Option<AdNetwork> forceShowInterstitial(string analyticsScreenName) {
      return controllers.interstitial.flatMap(ctrl => {
        var ad = ctrl.retrieveAd();
        var tplOpt = ad.map(cr => {
          interstitialShowing.value = cr.network.some();
          // The time is recorded as soon as an ad is retrieved, before the show call and whatever
          // its outcome.
          lastInterstitialTime = (int) Time.time;
          // Ad events are sent to analytics on the main thread.
          var adShowResult = cr.value(new ReportAdEvents(evt => 
            OnMainThread.run(() => 
              reportInterstitialDisplayed(analyticsScreenName, cr.network, evt)
            )
          ));
          // interstitialShowing is cleared together with the delayed consume, 5 seconds later.
          consumeAdDelayed(cr, () =>
              interstitialShowing.value = F.none<AdNetwork>()
          );
          return F.t(cr.network, adShowResult);
        });

        reportToAnalytics(AdFormat.Interstitial, analyticsScreenName, tplOpt);

        return tplOpt.map(tpl => {
          var (network, adShowResult) = tpl;
          if (adShowResult.result.isRight) {
            reportAdView(network, AdFormat.Interstitial,
              analyticsScreenName, interstitialsWatched
            );
          }
          return network;
        });
      });
    }

    /// <summary>
    /// Increments first and then reports the new count, so the first view is reported as 1.
    /// </summary>
    void reportAdView(
      AdNetwork adNetwork, AdFormat format, 
      string analyticsScreenName, Ref<int> adsViewed
    ) {
      adsViewed.value++;
      analytics.report(new AE_LORVARELAds_AdView(adNetwork, format, analyticsScreenName, adsViewed.value));
    }

    void reportToAnalytics<A>(
      AdFormat format, string analyticsScreenName,
      Option<Tpl<AdNetwork, AdShowResult<A>>> adAndResult
    ) => analytics.report(new AE_LORVARELAds_TryShowAd(format, analyticsScreenName,
      adAndResult.map(a => {
        var (network, result) = a;
        return new AE_LORVARELAds_TryShowAd.FilledWith(network, result.result.leftValue);
      }))
    );

    void reportInterstitialDisplayed(string analyticsScreenName, AdNetwork network, AdEvent evt) 
      => analytics.report(new AE_LORVARELAds_InterstitialDisplayed(network, analyticsScreenName, evt));

    /// <summary>
    /// Waits 5 seconds on the ad-aware time context, calls consumed() on the ad, then runs
    /// onConsume if one was given.
    /// </summary>
    void consumeAdDelayed(
      AdWaterfallController.Ad ad, Action onConsume = null
    ) => 
      TimeContext.realTimeButPauseWhenAdIsShowing.after(5.seconds(), () => {
        consumeAd(ad);
        onConsume?.Invoke();
      });

    void consumeAd(AdWaterfallController.Ad ad) => ad.consumed();
  }
}

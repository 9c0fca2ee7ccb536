/*
 * Builds one ad-network provider per registered factory by deciding which ad types to set up for a
 * network and deferring the network's SDK setup behind lazy values. Each `Factory<Data>` checks
 * the platform, user consent, the remote config and a developer preference, then wraps its
 * initializer and per-ad-type setup functions so the initializer runs up front only when forced.
 * It otherwise runs when something first forces the lazy data. `create` returns an immutable
 * `AdNetworkProvider` holding optional lazy banner, interstitial, rewarded and offerwall functions
 * plus signals, or None when the network is skipped or setup throws. The static `factories` list
 * and the `devForceInitAdNetworks` preference are shared by every factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using static System.String;
using static com.beltelor.LORVARELLib.Data.typeclasses.Str;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using static com.beltelor.LORVARELLib.Extensions.Scope;

// ReSharper disable once CheckNamespace

namespace com.beltelor.LORVARELGame.AdNetworks {
  public sealed class AdNetworkProvider : IAdNetworkProvider {
    /// <summary>
    /// Bundle of services handed to `IFactory.create`, compared by value across all six fields.
    /// </summary>
    public readonly struct FactoryInitDependencies : IEquatable<FactoryInitDependencies> {
      public readonly LORVARELConfig cfg;
      public readonly LORVARELAnalytics analytics;
      public readonly AdTargetingData targetingData;
      public readonly IDisposableTracker adsTracker;

      /// <summary>
      /// Views are passed as lazy values, so building this struct does not create them.
      /// </summary>
      public readonly LazyVal<LORVARELAdNetBannerAdView> bannerAdView;
      public readonly LazyVal<LORVARELAdNetInterstitialAdView> interstitialAdView;

      public FactoryInitDependencies(
        LORVARELConfig cfg, LORVARELAnalytics analytics, AdTargetingData targetingData,
        IDisposableTracker adsTracker, LazyVal<LORVARELAdNetBannerAdView> bannerAdView,
        LazyVal<LORVARELAdNetInterstitialAdView> interstitialAdView
      ) {
        this.cfg = cfg;
        this.analytics = analytics;
        this.targetingData = targetingData;
        this.adsTracker = adsTracker;
        this.bannerAdView = bannerAdView;
        this.interstitialAdView = interstitialAdView;
      }

      public override string ToString() =>
        $"FactoryInitDependencies(cfg: {cfg}, analytics: {analytics}, targetingData: {targetingData}, " +
        $"adsTracker: {adsTracker}, bannerAdView: {bannerAdView}, interstitialAdView: {interstitialAdView})";

      /// <summary>
      /// Combines the six field hashes with the multiply-by-397-then-xor scheme inside `unchecked`,
      /// so overflow wraps instead of throwing; null references contribute 0.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ (cfg != null ? cfg.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (analytics != null ? analytics.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ targetingData.GetHashCode();
          hashCode = (hashCode * 397) ^ (adsTracker != null ? adsTracker.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (bannerAdView != null ? bannerAdView.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (interstitialAdView != null ? interstitialAdView.GetHashCode() : 0);
          return hashCode;
        }
      }

      /// <summary>
      /// Field-by-field comparison using each field's own `Equals`, matching the fields mixed into
      /// `GetHashCode`.
      /// </summary>
      public bool Equals(FactoryInitDependencies other) => 
        cfg.Equals(other.cfg) && analytics.Equals(other.analytics) && targetingData.Equals(other.targetingData) 
        && adsTracker.Equals(other.adsTracker) && bannerAdView.Equals(other.bannerAdView) 
        && interstitialAdView.Equals(other.interstitialAdView);

      /// <summary>
      /// Boxed comparison: true only when `obj` is this struct type and all fields match.
      /// </summary>
      public override bool Equals(object obj) => obj is FactoryInitDependencies && Equals((FactoryInitDependencies) obj);

      public static bool operator ==(FactoryInitDependencies left, FactoryInitDependencies right) => left.Equals(right);

      public static bool operator !=(FactoryInitDependencies left, FactoryInitDependencies right) => !left.Equals(right);
    }
    /// <summary>
    /// Argument passed to a factory's initializer; `cfg` is a shortcut to `deps.cfg`.
    /// </summary>
    public struct FactoryInitData {
      public readonly FactoryInitDependencies deps;
      public LORVARELConfig cfg => deps.cfg;

      public FactoryInitData(FactoryInitDependencies deps) {
        this.deps = deps;
      }
    }

    /// <summary>
    /// Non-generic view of a factory so that factories with different `Data` types can share the
    /// `factories` list.
    /// </summary>
    public interface IFactory {
      AdNetwork adNetwork { get; }

      Option<IAdNetworkProvider> create(FactoryInitDependencies deps, ITiming timing);
      bool supports(AdType type);
    }

    /// <summary>
    /// `Data` is whatever the network's initializer produces; every per-ad-type setup function
    /// takes that same value as input.
    /// </summary>
    public class Factory<Data> : IFactory {
      public struct InitializerResult {
        public readonly Data data;
        public readonly AdNetworkSignals signals;

        public InitializerResult(Data data, AdNetworkSignals signals) {
          this.data = data;
          this.signals = signals;
        }


        public override string ToString() => $"{nameof(InitializerResult)}[{nameof(data)}: {data}, {signals}]";
      }
      /// <summary>
      /// `create` returns None unless `Application.platform` is contained here.
      /// </summary>
      public readonly System.Collections.Generic.IEnumerable<RuntimePlatform> supportedPlatforms;
      /// <summary>
      /// Produces the network's data and its signals; `create` invokes it either immediately or
      /// through a lazy value.
      /// </summary>
      public readonly Fn<FactoryInitData, InitializerResult> initializer;
      /// <summary>
      /// None in any setup option means this network cannot serve that ad type; `supports` reads
      /// exactly these options.
      /// </summary>
      public readonly Option<CreateBannerFns> setupBanners;
      public readonly Option<Fn<Data, InterstitialFns>> setupInterstitials;
      public readonly Option<Fn<Data, RewardedFns>> setupRewarded;
      public readonly Option<Fn<Data, AdFetchReport, LorvarelOfferwall>> setupOfferwall;
      /// <summary>
      /// When true, `create` skips the network if the targeting data reports restricted data
      /// collection.
      /// </summary>
      public readonly bool needsUserConsent;
      public AdNetwork adNetwork { get; }

      /// <summary>
      /// Banner setup also receives the placement type chosen from the config, or `Bottom` when
      /// forced by the developer preference.
      /// </summary>
      public delegate BannerFns CreateBannerFns(Data data, BannerCfg.Type type);

      /// <summary>
      /// Answers from the presence of the matching setup function; any value outside the four ad
      /// types throws `ArgumentOutOfRangeException`.
      /// </summary>
      public bool supports(AdType type) {
        switch (type) {
          case AdType.Banner: return setupBanners.isSome;
          case AdType.Interstitial: return setupInterstitials.isSome;
          case AdType.Rewarded: return setupRewarded.isSome;
          case AdType.Offerwall: return setupOfferwall.isSome;
          default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
      }

      /// <summary>
      /// Setup functions left null become None through `F.opt`, which makes the network unsupported
      /// for that ad type.
      /// </summary>
      public Factory(
        AdNetwork adNetwork, System.Collections.Generic.IEnumerable<RuntimePlatform> supportedPlatforms,
        Fn<FactoryInitData, InitializerResult> initializer, CreateBannerFns setupBanners = null,
        Fn<Data, InterstitialFns> setupInterstitials = null,
        Fn<Data, RewardedFns> setupRewarded = null,
        Fn<Data, AdFetchReport, LorvarelOfferwall> setupOfferwall = null, bool needsUserConsent = false
      ) {
        this.adNetwork = adNetwork;
        this.supportedPlatforms = supportedPlatforms;
        this.initializer = initializer;
        this.setupBanners = F.opt(setupBanners);
        this.setupInterstitials = F.opt(setupInterstitials);
        this.setupRewarded = F.opt(setupRewarded);
        this.setupOfferwall = F.opt(setupOfferwall);
        this.needsUserConsent = needsUserConsent;
      }

      /// <summary>
      /// Order matters: checks run first, then the lazy data is built, and only then are the
      /// ad-type functions mapped over it.
      /// </summary>
      public Option<IAdNetworkProvider> create(FactoryInitDependencies deps, ITiming timing) {
        // Both locals start as defaults and are captured by reference. `initialize` therefore sees
        // `initData` as assigned later, and the mapping lambdas see `lazyData` once a branch below
        // sets it.
        var initData = default(FactoryInitData);
        var lazyData = default(LazyVal<Data>);
        InitializerResult initialize() => initializer(initData);
        // First gate: an unsupported platform returns None before any config is read.
        if (!supportedPlatforms.Contains(Application.platform)) {
          if (Log.d.isInfo()) Log.d.info($"Ad network provider {adNetwork} is not supported on platform {Application.platform}.");
          return F.none<IAdNetworkProvider>();
        }

        // Second gate: consent applies only to factories created with `needsUserConsent`.
        if (needsUserConsent && deps.targetingData.dataCollection.restricted()) {
          if (Log.d.isInfo()) Log.d.info($"Ad network provider {adNetwork} is disabled because user did not give consent.");
          return F.none<IAdNetworkProvider>();
        }

        Option<BannerCfg.Type> bannerType;
        bool shouldInitialize, forceInitCfg, forceInitDev, interstitialsEnabled, rewardedEnabled, offerwallEnabled;
        using (timing.frameScope("checking shouldSetup")) {
          var cfg = deps.cfg;

          // Forcing can come from the remote config list or from the locally stored developer
          // preference.
          forceInitCfg = cfg.forceInitAdNetworks.networks.Contains(adNetwork);
          forceInitDev = devForceInitAdNetworks.value.Contains(adNetwork);

          // Only a force flag triggers eager initialization; merely enabling ad types keeps
          // initialization lazy.
          shouldInitialize = forceInitCfg || forceInitDev;

          bannerType = cfg.adNetBannerType(adNetwork);
          // Falls back to a `Bottom` banner only when the config gives no banner type, this
          // network has a banner setup and the developer preference forces it. If the config says
          // Top, that value is kept.
          bannerType = bannerType || setupBanners.filter(_ => forceInitDev).map(_ => BannerCfg.Type.Bottom);
          // The config can request banners for a network without a banner setup; the request is
          // then dropped with a warning.
          if (bannerType.isSome && setupBanners.isNone) {
            warnThatSubsystemIsNotSupported("banners", deps.cfg.clientAndConfigSubversionsMatch);
            bannerType = F.none<BannerCfg.Type>();
          }

          // The same rule is used for each ad type. A developer force enables only types the
          // network supports, while a config flag is checked afterwards and cleared with a warning
          // if unsupported.
          interstitialsEnabled = (setupInterstitials.isSome && forceInitDev) || cfg.adNetInterstitialsEnabled(adNetwork);
          if (interstitialsEnabled && setupInterstitials.isNone) {
            warnThatSubsystemIsNotSupported("interstitials", deps.cfg.clientAndConfigSubversionsMatch);
            interstitialsEnabled = false;
          }

          rewardedEnabled = (setupRewarded.isSome && forceInitDev) || cfg.adNetIncentivizedEnabled(adNetwork);
          if (rewardedEnabled && setupRewarded.isNone) {
            warnThatSubsystemIsNotSupported("rewarded", deps.cfg.clientAndConfigSubversionsMatch);
            rewardedEnabled = false;
          }

          offerwallEnabled = (setupOfferwall.isSome && forceInitDev) || cfg.adNetOfferwallEnabled(adNetwork);
          if (offerwallEnabled && setupOfferwall.isNone) {
            warnThatSubsystemIsNotSupported("offerwall", deps.cfg.clientAndConfigSubversionsMatch);
            offerwallEnabled = false;
          }

          // Assigned only after all gates pass; the initializer closure reads this value when it
          // eventually runs.
          initData = new FactoryInitData(deps);

          // With no force flag and no enabled ad type there is nothing to do, so the network is
          // skipped with a debug log of every flag.
          var doingSomething = shouldInitialize || bannerType.isSome || interstitialsEnabled || rewardedEnabled || offerwallEnabled;
          if (!doingSomething) {
            if (Log.d.isDebug())
              Log.d.debug($"{adNetwork} not setting up: " +
                               $"{nameof(forceInitCfg)}={forceInitCfg} " +
                               $"{nameof(forceInitDev)}={forceInitDev} " +
                               $"{nameof(bannerType)}={bannerType} " +
                               $"{nameof(interstitialsEnabled)}={interstitialsEnabled} " +
                               $"{nameof(rewardedEnabled)}={rewardedEnabled} " +
                               $"{nameof(offerwallEnabled)}={offerwallEnabled}");
            return F.none<IAdNetworkProvider>();
          }
        }

        // Everything from here on, including a forced initializer run, is inside the try.
        // Exceptions thrown later, when a lazy value is forced, are not caught here.
        using (timing.frameScope("trycatch")) {
          try {
            // Forced: `initialize` runs now and both lazies wrap already-computed values.
            // Otherwise `lazyInit` wraps `initialize`, and `lazyData` is derived from it, so the
            // first forcing of any ad-type function or of the data runs the initializer.
            var lazyInit =
              shouldInitialize
                ? timing.frameScope("forceInit").use(() => {
                  var initResult = initialize();
                  lazyData = F.lazyLift(initResult.data);
                  return F.lazyLift(initResult);
                })
                : timing.frameScope("creating lazy").use(() => {
                  var lazy = F.lazy(initialize);
                  lazyData = lazy.lazyMap(it => it.data);
                  return lazy;
                });

            // Some only when both a banner type survived the checks and a banner setup exists; the
            // setup call itself waits until the lazy data is forced.
            var bannerFns = timing.frameScope("bannerFns").use(() => {
              return bannerType.flatMap(
                type => setupBanners.map(
                  setup => lazyData.lazyMap(data => setup(data, type))
                )
              );
            });

            // Interstitial and rewarded functions are mapped lazily over the data only when their
            // flags survived the checks.
            var interstitialFns = timing.frameScope("interstitialFns").use(() => interstitialsEnabled ? setupInterstitials.map(f => lazyData.lazyMap(f)) : Option<LazyVal<InterstitialFns>>.None);
            var rewardedFns = timing.frameScope("rewardedFns").use(() => rewardedEnabled ? setupRewarded.map(f => lazyData.lazyMap(f)) : Option<LazyVal<RewardedFns>>.None); 
            // The `AdFetchReport` is created inside the lambda, so it is built only when the
            // offerwall lazy is forced.
            var offerwallFns = timing.frameScope("offerwallFns").use(() => offerwallEnabled ? setupOfferwall.map(f => lazyData.lazyMap(data => f(data, AdFetchReport_.create(deps.analytics, AdType.Offerwall)))) : Option<LazyVal<LorvarelOfferwall>>.None);

            var provider = timing.frameScope("signals & provider").use(() => {
              // Signals are derived from the lazy init result, so the provider can be built before
              // the initializer has run.
              var signals = extractSignals(lazyInit);
              return new AdNetworkProvider(adNetwork, bannerFns, interstitialFns, rewardedFns, offerwallFns, signals);
            });

            // Adds an `onShow` handler. Each shown console gets entries telling whether the data
            // has completed and reading `lazyData.strict`, which yields the initialized data.
            timing.frameScope("dconsole").use(() => DConsole.instance.onShow += dc => {
              var r = dc.registrarFor("AdNet Factory");
              r.register($"{adNetwork} initialized?", () => lazyData.isCompleted);
              r.register($"{adNetwork} init", () => lazyData.strict);
            });

            // Debug level prints the whole provider; info level prints only the network name.
            if (Log.d.isDebug()) Log.d.debug($"Ad network setup complete: {provider}");
            else if (Log.d.isInfo()) Log.d.info($"Ad network setup complete: {s(provider.network, AdNetwork_.str)}");

            // Success is reported after the provider is fully built; only the catch below reports
            // failure.
            timing.frameScope("analytics").use(() => deps.analytics.report(new AE_LORVARELAds_AdNetworkInit(adNetwork, true)));
            return F.some<IAdNetworkProvider>(provider);
          } catch (Exception e) {
            // Any exception during setup logs an error, reports a failed init to analytics and
            // skips this network instead of propagating.
            Log.d.error($"Error while creating {adNetwork}, skipping", e);
            deps.analytics.report(new AE_LORVARELAds_AdNetworkInit(adNetwork, false));
            return F.none<IAdNetworkProvider>();
          }
        }
      }

      /// <summary>
      /// Turns the lazy init result into a future of its signals, then into a reactive value of an
      /// optional result. Until that result exists, each signal reads its default (`false` or
      /// `DisableUIInput.False`); afterwards it follows the network's own signal.
      /// </summary>
      private static AdNetworkSignals extractSignals(LazyVal<InitializerResult> lazyInit) {
        var initF = lazyInit.asFuture().map(it => it.signals).toRxVal();
        var disableGameSound = initF.flatMap(it => it.fold(RxVal.cached(false), s => s.disableGameSound));
        return new AdNetworkSignals(initF.flatMap(it => it.fold(RxVal.cached(AdNetworkSignals.DisableUIInput.False), s => s.disableUiInput)), disableGameSound, initF.flatMap(it => it.fold(RxVal.cached(false), s => s.pauseApplication)), initF.flatMap(it => it.fold(RxVal.cached(false), s => s.adRenderedByUnity)));
      }

      /// <summary>
      /// Logs at ERROR when client and config subversions match, and at INFO otherwise.
      /// </summary>
      private void warnThatSubsystemIsNotSupported(string subsystemName, bool subVersionIsLatest) {
        var level = subVersionIsLatest ? Log.Level.ERROR : Log.Level.INFO;
        if (Log.d.willLog(level)) Log.d.log(
          level,
          $"[{adNetwork}] {subsystemName} system is enabled " +
          $"({nameof(subVersionIsLatest)}={subVersionIsLatest}), " +
          "however the ad network does not support them!"
        );
      }
    }

    /// <summary>
    /// Player preference of networks to force-initialize. It makes `create` initialize eagerly and
    /// enable every ad type the network supports.
    /// </summary>
    public static readonly PrefVal<System.Collections.Immutable.ImmutableHashSet<AdNetwork>> devForceInitAdNetworks;
    /// <summary>
    /// Every known factory in registration order; `create` is asked per factory and may yield None.
    /// </summary>
    public static readonly System.Collections.Immutable.ImmutableList<IFactory> factories;

    static AdNetworkProvider() {
      // Stored under a key ending in `_v2`, matching the old key deleted at the end of this
      // constructor.
      devForceInitAdNetworks = PrefVal.player.hashSet(key: $"{nameof(AdNetworkProvider)}_{nameof(devForceInitAdNetworks)}_v2", AdNetwork_.serializedRW);

      factories = locally(() => {
        var b = System.Collections.Immutable.ImmutableList.CreateBuilder<IFactory>();

        b.Add(TestAdNet.factory);
        b.Add(LORVARELAdNet.factory);

        // Numbered slots of the same network type each get their own `AdNetwork` value and a
        // selector for the matching config slot.
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob, c => c.admobs._1));
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob2, c => c.admobs._2));
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob3, c => c.admobs._3));
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob4, c => c.admobs._4));
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob5, c => c.admobs._5));
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob6, c => c.admobs._6));
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob7, c => c.admobs._7));
        b.Add(AdMobAdNet.factory(AdNetwork.AdMob8, c => c.admobs._8));

        b.Add(SupersonicAdNet.factory);

        b.Add(AppNextAdNet.factory);
        b.Add(AmazonAdNet.factory);
        
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin, c => c.appLovin.tiers._1));
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin2, c => c.appLovin.tiers._2));
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin3, c => c.appLovin.tiers._3));
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin4, c => c.appLovin.tiers._4));
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin5, c => c.appLovin.tiers._5));
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin6, c => c.appLovin.tiers._6));
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin7, c => c.appLovin.tiers._7));
        b.Add(AppLovinAdNet.factory(AdNetwork.AppLovin8, c => c.appLovin.tiers._8));

        b.Add(ChartboostAdNet.factory);
        b.Add(UnityAdsAdNet.factory);
        b.Add(KidozAdNet.factory);

        b.Add(OGuryAdNet.factory);

        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome, c => c.superAwesomes._1));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome2, c => c.superAwesomes._2));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome3, c => c.superAwesomes._3));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome4, c => c.superAwesomes._4));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome5, c => c.superAwesomes._5));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome6, c => c.superAwesomes._6));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome7, c => c.superAwesomes._7));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome8, c => c.superAwesomes._8));

        // The video variants read the same `superAwesomes` config slots as the matching non-video
        // entries above.
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo, c => c.superAwesomes._1));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo2, c => c.superAwesomes._2));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo3, c => c.superAwesomes._3));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo4, c => c.superAwesomes._4));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo5, c => c.superAwesomes._5));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo6, c => c.superAwesomes._6));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo7, c => c.superAwesomes._7));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo8, c => c.superAwesomes._8));

        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe, c => c.loopmes._1));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe2, c => c.loopmes._2));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe3, c => c.loopmes._3));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe4, c => c.loopmes._4));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe5, c => c.loopmes._5));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe6, c => c.loopmes._6));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe7, c => c.loopmes._7));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe8, c => c.loopmes._8));

        b.Add(AerservAdNet.factory(AdNetwork.Aerserv, c => c.aerservs._1));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv2, c => c.aerservs._2));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv3, c => c.aerservs._3));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv4, c => c.aerservs._4));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv5, c => c.aerservs._5));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv6, c => c.aerservs._6));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv7, c => c.aerservs._7));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv8, c => c.aerservs._8));

        b.Add(MobvistaAdNet.factory);
        b.Add(MobvistaAdNet.factoryVideo);

        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience, c => c.facebookAudiences._1));
        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience2, c => c.facebookAudiences._2));
        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience3, c => c.facebookAudiences._3));
        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience4, c => c.facebookAudiences._4));
        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience5, c => c.facebookAudiences._5));
        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience6, c => c.facebookAudiences._6));
        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience7, c => c.facebookAudiences._7));
        b.Add(FacebookAudienceAdNet.factory(AdNetwork.FacebookAudience8, c => c.facebookAudiences._8));

        return b.ToImmutable();
      });
      // Removes the preference stored under the key without the `_v2` suffix; the set now lives
      // under the `_v2` key.
      UnityEngine.PlayerPrefs.DeleteKey($"{nameof(AdNetworkProvider)}_{nameof(devForceInitAdNetworks)}");
    }

    /// <summary>
    /// Each optional value is None when that ad type was not set up for this network; each Some
    /// holds a lazy that may run the network's initializer on first use.
    /// </summary>
    public AdNetwork network { get; }
    public Option<LazyVal<BannerFns>> bannerFns { get; }
    public Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    public Option<LazyVal<RewardedFns>> rewardedFns { get; }
    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    public AdNetworkSignals signals { get; }

    public AdNetworkProvider(
      AdNetwork network, Option<LazyVal<BannerFns>> bannerFns, Option<LazyVal<InterstitialFns>> interstitialFns,
      Option<LazyVal<RewardedFns>> rewardedFns, Option<LazyVal<LorvarelOfferwall>> offerwall, AdNetworkSignals signals
    ) {
      this.network = network;
      this.bannerFns = bannerFns;
      this.interstitialFns = interstitialFns;
      this.rewardedFns = rewardedFns;
      this.offerwall = offerwall;
      this.signals = signals;
    }

    /// <summary>
    /// Multi-line description used by the debug-level setup log in `create`.
    /// </summary>
    public override string ToString() => $@"{nameof(AdNetworkProvider)}[
  {nameof(network)}: {network}, 
  {nameof(bannerFns)}: {bannerFns}, 
  {nameof(interstitialFns)}: {interstitialFns}, 
  {nameof(rewardedFns)}: {rewardedFns}, 
  {nameof(offerwall)}: {offerwall}, 
  {nameof(signals)}: {signals}
]";
  }
}

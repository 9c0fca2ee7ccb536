/*
 * Builds one waterfall controller for each ad type that the config enables, and leaves the others
 * None. Each controller's networks come from the config's waterfall, with repeats dropped and
 * order kept. They are matched against the set-up networks' lazily made functions, and a network
 * that is named but not set up is logged and skipped. Banner and interstitial controllers get the
 * config's fallback, while rewarded has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.LORVARELGameAds;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// The waterfalls of the config, over the networks that were set up.
  public class LORVARELAdsControllersReal : LORVARELAdsControllers {
    public Option<IAdWaterfallController<BannerShowHideFns>> banner { get; }
    public Option<IAdWaterfallController<ShowInterstitialFn>> interstitial { get; }
    public Option<IAdWaterfallController<ShowRewardedFn>> rewarded { get; }

    public LORVARELAdsControllersReal(LORVARELAdsControllersArgs args) {
      // The timing scope covers the whole build, including the network lookup. The lazy network
      // list is only enumerated when the controller constructor copies it.
      using (args.timing.frameScope("banner")) banner = args.config.banner.map(cfg => controller(
        args, AdType.Banner, cfg.waterfallConfig, args.bannerFns, fns => fns.init, cfg.retrieveFallback
      ));
      using (args.timing.frameScope("interstitial")) interstitial = args.config.interstitials.map(cfg => controller(
        args, AdType.Interstitial, cfg.waterfallConfig, args.interstitialFns, fns => fns.init, cfg.retrieveFallback
      ));
      using (args.timing.frameScope("rewarded")) rewarded = args.config.rewarded.map(cfg => controller(
        args, AdType.Rewarded, cfg.waterfallConfig, args.rewardedFns, fns => fns.init, () => Option<ShowRewardedFn>.None
      ));
    }

    static IAdWaterfallController<A> controller<Fns, A>(
      LORVARELAdsControllersArgs args, AdType type, AdWaterfallConfig cfg, IDictionary<AdNetwork, LazyVal<Fns>> fns,
      Fn<Fns, AdWaterfallInit<A>> getInit, Fn<Option<A>> retrieveFallback
    ) {
      // Distinct keeps a repeated network at its first position, so a waterfall that names a
      // network twice holds it once.
      var inits = cfg.networks.Distinct().SelectMany(network => {
        if (fns.TryGetValue(network, out var lazy))
          return new[] { LORVARELAdsImpl.unlazyfy(network, lazy.lazyMap(getInit), Log.d) };
        Log.d.warn($"{type} waterfall names {network}, but it was not set up");
        return new AdWaterfallInit<A>[0];
      });
      return new AdWaterfallController<A>(
        cfg.controllerConfig, inits, retrieveFallback, AdFetchReport_.create(args.analytics, type)
      );
    }
  }
}

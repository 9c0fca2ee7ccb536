/*
 * Bundles the configuration, timing, analytics and per-network banner, interstitial and rewarded
 * function sets from which ad controllers are built; the constructor only stores each argument as
 * given.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using GenerationAttributes;

namespace com.beltelor.LORVARELGame.AdNetworks {
  [Record]
  public partial class LORVARELAdsControllersArgs {
    public readonly LORVARELConfig config;
    public readonly ITiming timing;
    public readonly LORVARELAnalytics analytics;
    /// <summary>
    /// One map per ad format, keyed by network; a network absent from a map has no functions for
    /// that format, and each entry is held as a LazyVal.
    /// </summary>
    public readonly IDictionary<AdNetwork, LazyVal<BannerFns>> bannerFns;
    public readonly IDictionary<AdNetwork, LazyVal<InterstitialFns>> interstitialFns;
    public readonly IDictionary<AdNetwork, LazyVal<RewardedFns>> rewardedFns;

    [GenerateCtor] public LORVARELAdsControllersArgs(
      LORVARELConfig config, ITiming timing, LORVARELAnalytics analytics, 
      IDictionary<AdNetwork, LazyVal<BannerFns>> bannerFns, IDictionary<AdNetwork, LazyVal<InterstitialFns>> interstitialFns,
      IDictionary<AdNetwork, LazyVal<RewardedFns>> rewardedFns
    ) {
      this.config = config;
      this.timing = timing;
      this.analytics = analytics;
      this.bannerFns = bannerFns;
      this.interstitialFns = interstitialFns;
      this.rewardedFns = rewardedFns;
    }
  }
}

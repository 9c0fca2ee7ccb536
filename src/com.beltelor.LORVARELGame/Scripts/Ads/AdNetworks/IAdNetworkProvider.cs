/*
 * Describes one ad network with its signals and, per format, an optional LazyVal holding banner,
 * interstitial, rewarded or offerwall functions.
 */
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public interface IAdNetworkProvider {
    AdNetwork network { get; }

    Option<LazyVal<BannerFns>> bannerFns { get; }
    Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    Option<LazyVal<RewardedFns>> rewardedFns { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }

    AdNetworkSignals signals { get; }
  }
}

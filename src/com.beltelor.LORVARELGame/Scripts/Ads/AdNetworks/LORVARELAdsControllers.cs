/*
 * Groups the optional waterfall controllers per format; each controller hands out ads typed by
 * that format's show function.
 */
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public interface LORVARELAdsControllers {
    Option<IAdWaterfallController<BannerShowHideFns>> banner { get; }
    Option<IAdWaterfallController<ShowInterstitialFn>> interstitial { get; }
    Option<IAdWaterfallController<ShowRewardedFn>> rewarded { get; }
  }
}

/*
 * Pairs a rewarded ad's network with a future for whether its video was watched, and decides per
 * operation mode which ad formats may show.
 */
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public struct RewardedAdResult {
    public readonly AdNetwork network;
    public readonly Future<bool> videoWatched;

    public RewardedAdResult(AdNetwork network, Future<bool> videoWatched) {
      this.network = network;
      this.videoWatched = videoWatched;
    }
  }

  public static class OperationModeExts {
    public static bool showBanner(this OperationMode mode) { return mode == OperationMode.AllAds; }
    public static bool showInterstitial(this OperationMode mode) { return mode == OperationMode.AllAds; }
    /// <summary>
    /// Rewarded ads show in every mode except NoAds; banners and interstitials need AllAds.
    /// </summary>
    public static bool showRewarded(this OperationMode mode) { return mode != OperationMode.NoAds; }
  }
}

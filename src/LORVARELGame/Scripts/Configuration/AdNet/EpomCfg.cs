/*
 * Immutable settings for a banner, interstitial and rewarded ad setup: three placement keys, an ad
 * server URL, a banner refresh interval in seconds and two audience flags. The constructor copies
 * every argument unchanged, so checks such as a positive refresh interval are left to whoever
 * builds or reads the struct. ToString lists all seven fields for logs.
 */
using System;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct EpomCfg {
    public readonly String bannerPlacementKey;
    public readonly String interstitialPlacementKey;
    public readonly String rewardedPlacementKey;
    public readonly String adServerUrl;
    /// <summary>
    /// No lower bound is enforced here; zero or negative values pass through unchanged.
    /// </summary>
    public readonly int bannerRefreshIntervalInSeconds;
    public readonly bool isChildrenDirected;
    public readonly bool isFamilyDirected;

    public EpomCfg(string bannerPlacementKey, string interstitialPlacementKey, string rewardedPlacementKey, string adServerUrl,
      int bannerRefreshIntervalInSeconds, bool isChildrenDirected, bool isFamilyDirected) {
      this.bannerPlacementKey = bannerPlacementKey;
      this.interstitialPlacementKey = interstitialPlacementKey;
      this.rewardedPlacementKey = rewardedPlacementKey;
      this.adServerUrl = adServerUrl;
      this.bannerRefreshIntervalInSeconds = bannerRefreshIntervalInSeconds;
      this.isChildrenDirected = isChildrenDirected;
      this.isFamilyDirected = isFamilyDirected;
    }

    public override String ToString() {
      return $"{nameof(EpomCfg)}[{nameof(bannerPlacementKey)}: {bannerPlacementKey}, " +
                                $"{nameof(interstitialPlacementKey)}: {interstitialPlacementKey}, " +
                                $"{nameof(rewardedPlacementKey)}: {rewardedPlacementKey}, " +
                                $"{nameof(adServerUrl)}: {adServerUrl}, " +
                                $"{nameof(bannerRefreshIntervalInSeconds)}: {bannerRefreshIntervalInSeconds}, " +
                                $"{nameof(isChildrenDirected)}: {isChildrenDirected}, " +
                                $"{nameof(isFamilyDirected)}: {isFamilyDirected}, ]";
    }
  }
}

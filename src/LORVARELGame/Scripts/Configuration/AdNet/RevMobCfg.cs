/*
 * Immutable ad settings: an app id, banner, interstitial and rewarded placement ids, and the
 * banner's width and height as percentages. Values are stored exactly as passed, with no range
 * check on the percentages, and no equality members are declared.
 */
using System;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct RevMobCfg {
    public readonly String appId;
    public readonly String bannerPlacementId;
    public readonly String interstitialPlacementId;
    public readonly String rewardedPlacementId;
    /// <summary>
    /// Float percentages; whether 50 or 0.5 stands for half is not decided here, since the struct
    /// only stores the number.
    /// </summary>
    public readonly float bannerWidthPercentage;
    public readonly float bannerHeightPercentage;

    public RevMobCfg(String appId, string bannerPlacementId, string interstitialPlacementId, string rewardedPlacementId,
      float bannerWidthPercentage, float bannerHeightPercentage) {
      this.appId = appId;
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.bannerWidthPercentage = bannerWidthPercentage;
      this.bannerHeightPercentage = bannerHeightPercentage;
    }

    public override String ToString() {
      return $"{nameof(RevMobCfg)}[{nameof (appId)}: {appId}, " +
                   $"{nameof(bannerPlacementId)}: {bannerPlacementId}, " +
                   $"{nameof(interstitialPlacementId)}: {interstitialPlacementId}, " +
                   $"{nameof(rewardedPlacementId)}: {rewardedPlacementId} ]";
    }
  }
}

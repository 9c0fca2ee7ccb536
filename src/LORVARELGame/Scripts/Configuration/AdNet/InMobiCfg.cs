/*
 * Immutable ad settings: an account id string, numeric placement ids for banner, interstitial and
 * rewarded ads, a banner refresh interval, separate top and bottom banner sizes and a preload
 * flag. The constructor stores each value unchanged and no equality members are declared, so
 * comparisons fall back to the default struct Equals, which compares fields. ToString renders the
 * settings for logs.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct InMobiCfg {
    public readonly String accountId;
    public readonly long bannerPlacementId;
    public readonly long interstitialPlacementId;
    public readonly long rewardedPlacementId;
    /// <summary>
    /// Stored as given, with no unit conversion or bounds check.
    /// </summary>
    public readonly int bannerRefreshInterval;
    public readonly Size topBannerSize;
    public readonly Size bottomBannerSize;
    public readonly bool preloadBanner;

    public InMobiCfg(String accountId, long bannerPlacementId, long interstitialPlacementId, long rewardedPlacementId,
      int bannerRefreshInterval, Size topBannerSize, Size bottomBannerSize, bool preloadBanner) {
      this.accountId = accountId;
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.bannerRefreshInterval = bannerRefreshInterval;
      this.topBannerSize = topBannerSize;
      this.bottomBannerSize = bottomBannerSize;
      this.preloadBanner = preloadBanner;
    }

    public override String ToString() {
      return $"{nameof(InMobiCfg)}[{nameof (accountId)}: {accountId}, " +
                   $"{nameof(topBannerSize)}: {topBannerSize}, " +
                   $"{nameof(bottomBannerSize)}: {bottomBannerSize}, " +
                   $"{nameof(bannerPlacementId)}: {bannerPlacementId}, " +
                   $"{nameof(bannerRefreshInterval)}: {bannerRefreshInterval}, " + 
                   $"{nameof(interstitialPlacementId)}: {interstitialPlacementId}, " +
                   $"{nameof(rewardedPlacementId)}: {rewardedPlacementId}]";
    }
  }
}

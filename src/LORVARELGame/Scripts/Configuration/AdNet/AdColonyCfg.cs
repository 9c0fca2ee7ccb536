/*
 * Immutable value holder for an ad network's app id and its interstitial and rewarded zone ids.
 * The constructor stores the three strings as given, without checks, and ToString renders them for
 * logging.
 */
using System;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct AdColonyCfg {
    public readonly String appId;
    public readonly String interstitialZoneId;
    public readonly String rewardedZoneId;

    public AdColonyCfg(String appId, string interstitialZoneId, string rewardedZoneId) {
      this.appId = appId;
      this.interstitialZoneId = interstitialZoneId;
      this.rewardedZoneId = rewardedZoneId;
    }

    public override String ToString() {
      return $"{nameof(AdColonyCfg)}[{nameof (appId)}: {appId}, " +
                   $"{nameof(interstitialZoneId)}: {interstitialZoneId}, " +
                   $"{nameof(rewardedZoneId)}: {rewardedZoneId}]";
    }
  }
}

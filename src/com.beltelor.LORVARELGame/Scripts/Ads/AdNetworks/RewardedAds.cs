/*
 * Rewarded-ad contract: a reactive availability flag and a show call that takes an analytics
 * screen name.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public interface RewardedAds {
    IRxVal<bool> rewardedAdAvailable { get; }
    Option<RewardedAdResult> showRewarded(string analyticsScreenName);
  }
}

/*
 * Enums for ad events, formats, show failure kinds and operation modes, each with explicit values
 * from zero.
 */
namespace com.beltelor.LORVARELGame.AdNetworks {
  public enum AdEvent : byte { Shown = 0, Clicked = 1, Closed = 2 }
  public enum AdFormat { Banner = 0, Interstitial = 1, Rewarded = 2 }
  public enum AdShowFailure : byte { FailCheck = 0, FailException = 1 }
  public enum OperationMode : byte { AllAds = 0, OnlyRewardedAds = 1, NoAds = 2 }
}

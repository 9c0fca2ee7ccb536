/*
 * Waterfall enums, plus AdFetchReport, a callback that is given a network and one of its fetch
 * states.
 */
namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public enum HasAd : byte { HasAd = 0, NoAd = 1 }
  public enum AdFetchReportState : byte { Start, Delayed, Done, Fail, NoFill, AdExpired, IllegalStateSwitch }
  public delegate void AdFetchReport(AdNetwork network, AdFetchReportState state);

  public enum AdWaterfallState : byte { Initial, Ongoing, Consumed }
}

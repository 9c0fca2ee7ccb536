/*
 * Gives each AdFetchReportState a fixed lowercase, hyphenated name through a Str instance, for use
 * wherever the state is turned into text.
 */
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class AdFetchReportState_ {
    public static readonly Str<AdFetchReportState> str = new Str.LambdaStr<AdFetchReportState>(s => {
      switch (s) {
        case AdFetchReportState.Start: return "start";
        case AdFetchReportState.Delayed: return "delayed";
        case AdFetchReportState.Done: return "done";
        case AdFetchReportState.Fail: return "fail";
        case AdFetchReportState.NoFill: return "no-fill";
        case AdFetchReportState.AdExpired: return "ad-expired";
        case AdFetchReportState.IllegalStateSwitch: return "illegal-state-switch";
        // Only the seven listed states have names; any other value cast to the enum throws.
        default: throw new ArgumentOutOfRangeException(nameof(s), s, null);
      }
    });
  }
}

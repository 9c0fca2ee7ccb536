/*
 * Reports the install referrer, if there is one, as an AE_Referrer event. The event is marked
 * first until a Crunchy submission of it succeeds. referrerReported is a persisted player
 * preference that defaults to false.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.Analytics {
  public static class LORVARELAnalyticsReportReferrer {
    public static readonly PrefVal<bool> referrerReported = PrefVal.player.boolean(
      "LORVARELAnalyticsReal_referrerReported", false
    );

    public static void report(
      LORVARELAnalytics backing, Ref<bool> referrerReported, 
      Option<GAReferrer> referrerOpt
    ) {
      foreach (var referrer in referrerOpt) {
        // Mark the `AE_Referrer` as first until it has been reported successfully
        var first = !referrerReported.value;
        var result = backing.report(new AE_Referrer(referrer, first));
        // Forcing strict evaluates the lazy Crunchy result. Only a true completion sets the flag,
        // so a failure leaves the next report marked first again.
        if (first) {
          var future = result.crunchyResult.strict;
          future.onComplete(success => {
            if (success)
              referrerReported.value = true;
          });
        }
      }
    }
  }
}

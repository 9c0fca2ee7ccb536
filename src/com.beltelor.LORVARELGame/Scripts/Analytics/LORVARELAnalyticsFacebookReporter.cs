/*
 * Forwards a Facebook event to FacebookAnalytics. The runtime type of the event's facebookData
 * decides whether it is logged as a plain event or as a purchase.
 */
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsFacebookReporter 
    : LORVARELAnalyticsPipelineStage<IFacebookEvent, Unit> {
    readonly FacebookAnalytics fbAnalytics;

    public LORVARELAnalyticsFacebookReporter(FacebookAnalytics fbAnalytics) {
      this.fbAnalytics = fbAnalytics;
    }

    public Unit report(IFacebookEvent evt) {
      // Any other payload type, including null, falls to default. That branch logs an error and
      // still returns unit, so the calling pipeline carries on.
      switch (evt.facebookData) {
        case FacebookData data:
          fbAnalytics.logEvent(data.name, data.valueToSum, data.parameters);
          break;
        case FacebookPurchaseData data:
          fbAnalytics.logPurchase(data.purchaseAmount, data.currency, data.parameters);
          break;
        default:
          LORVARELLib.Logger.Log.d.error("Unreachable code");
          break;
      }
      return F.unit;
    }

    void LORVARELAnalyticsPipelineStage<IFacebookEvent>.report(IFacebookEvent data) => report(data);
  }
}

/*
 * Validates a Firebase event's name and parameters into a FirebaseEvent. A valid event is logged
 * to the Firebase client; an invalid one has its validation errors logged as a warning.
 */
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsFirebaseReporter 
      : LORVARELAnalyticsPipelineStage<IFirebaseEvent, Unit> {
    public readonly IFirebaseAnalytics firebaseClient;
    public readonly ILog log;

    public LORVARELAnalyticsFirebaseReporter(
      IFirebaseAnalytics firebaseClient, ILog log
    ) {
      this.firebaseClient = firebaseClient;
      this.log = log;
    }

    public Unit report(IFirebaseEvent data) {
      var fireEvent = FirebaseEvent.a(data.eventName, data.firebaseParams());
      if (log.isDebug()) log.debug($"{nameof(LORVARELAnalyticsFirebaseReporter)} event: {fireEvent}");

      // The body returns on its first pass, so the error path below runs only when validation
      // produced no right value.
      foreach (var evt in fireEvent.rightValue) {
        firebaseClient.logEvent(evt);
        return F.unit;
      }
      
      // Here the left side holds the errors, joined one per line for the warning.
      var errors = fireEvent.leftOrThrow.mkString("\n");
      if (log.isWarn()) log.warn($"{nameof(LORVARELAnalyticsFirebaseReporter)}:\n{errors}");

      return F.unit;
    }

    void LORVARELAnalyticsPipelineStage<IFirebaseEvent>.report(IFirebaseEvent data) => report(data);
  }
}

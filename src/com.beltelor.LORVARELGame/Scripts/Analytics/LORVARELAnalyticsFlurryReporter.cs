/*
 * Sends a Flurry event through the Flurry agent, using the name-only overload when the event
 * carries no parameters.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELGame.FlurryAnalytics.com.flurry.android;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsFlurryReporter 
      : LORVARELAnalyticsPipelineStage<IFlurryEvent, Unit> {
    readonly IFlurryAgent flurryClient;

    public LORVARELAnalyticsFlurryReporter(
      IFlurryAgent flurryClient
    ) {
      this.flurryClient = flurryClient;
    }

    public Unit report(IFlurryEvent data) {
      IDictionary<string, string> parameters = data.flurryParams();
      // An empty parameter dictionary takes the name-only call instead of passing an empty map.
      if (parameters.isEmpty())
        flurryClient.logEvent(data.eventName);
      else
        flurryClient.logEvent(data.eventName, parameters);
      return F.unit;
    }

    void LORVARELAnalyticsPipelineStage<IFlurryEvent>.report(IFlurryEvent data) => report(data);
  }
}

/*
 * The analytics entry point maps any IAnalyticsEvent to a report; pipeline stages take events of
 * one narrower type.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface LORVARELAnalytics {
    LORVARELAnalyticsReport report(IAnalyticsEvent data);
  }

  public interface LORVARELAnalyticsPipelineStage<in A> where A : IAnalyticsEvent {
    void report(A data);
  }

  public interface LORVARELAnalyticsPipelineStage<in A, out R> : LORVARELAnalyticsPipelineStage<A>
  where A : IAnalyticsEvent {
    /// <summary>
    /// Hides the void report of the base stage, so an implementer has to supply both forms.
    /// </summary>
    R report(A data);
  }
}

/*
 * Wraps a pipeline stage with a repeating timer that sends a fixed keep-alive event to the same
 * backing stage. Each reported event stops the running timer and starts a new one, so keep-alives
 * depend on the time since the last real event. The static class only supplies a factory that
 * infers the type arguments and falls back to the default time context when none is given.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.Analytics {
  public static class LORVARELAnalyticsKeepAlive {
    public static LORVARELAnalyticsKeepAlive<A, KeepAliveEvt, R> a<A, KeepAliveEvt, R>(
      LORVARELAnalyticsPipelineStage<A, R> backing, Duration keepAlivePeriod,
      string forService, KeepAliveEvt keepAliveEvt, ILog log,
      ITimeContext timeContext = null
    ) where A : IAnalyticsEvent where KeepAliveEvt : AE_SessionKeepAlive, A =>
      new LORVARELAnalyticsKeepAlive<A, KeepAliveEvt, R>(
        backing, keepAlivePeriod, forService, keepAliveEvt,
        log, timeContext.orDefault()
      );
  }

  /// <summary>
  /// KeepAliveEvt must also be an A, so the keep-alive event can be passed to the backing stage
  /// unchanged.
  /// </summary>
  public class LORVARELAnalyticsKeepAlive<A, KeepAliveEvt, R>
      : LORVARELAnalyticsPipelineStage<A, R> where A : IAnalyticsEvent 
                                        where KeepAliveEvt : AE_SessionKeepAlive, A {
    public readonly LORVARELAnalyticsPipelineStage<A, R> backing;
    public readonly Duration keepAlivePeriod;
    public readonly string forService;
    public readonly ILog log;
    public readonly ITimeContext timeContext;
    public readonly KeepAliveEvt keepAliveEvt;

    [NotNull] Coroutine keepAliveCoroutine;

    public LORVARELAnalyticsKeepAlive(LORVARELAnalyticsPipelineStage<A, R> backing, 
      Duration keepAlivePeriod, string forService, KeepAliveEvt keepAliveEvt, ILog log, ITimeContext timeContext
    ) {
      this.backing = backing;
      this.keepAlivePeriod = keepAlivePeriod;
      this.forService = forService;
      this.log = log;
      this.keepAliveEvt = keepAliveEvt;
      this.timeContext = timeContext;

      // Must come after the assignments above. Creating the coroutine reads timeContext,
      // keepAlivePeriod and forService, and its callback uses backing, log and keepAliveEvt.
      this.keepAliveCoroutine = createKeepAliveCoroutine();
    }

    public R report(A data) {
      updateKeepAlive();
      return backing.report(data);
    }

    void updateKeepAlive() {
      // Restart timeout.
      keepAliveCoroutine.stop();
      keepAliveCoroutine = createKeepAliveCoroutine();
    }

    Coroutine createKeepAliveCoroutine() =>
      timeContext.every(keepAlivePeriod, () => {
          if (log.isVerbose()) log.verbose($"Dispatching analytics keep alive to {forService}");
          // Goes straight to backing rather than through report, so a keep-alive does not restart
          // its own timer.
          backing.report(keepAliveEvt);
          return true;
        },
        $"Analytics keep alive for {forService}"
      );

    void LORVARELAnalyticsPipelineStage<A>.report(A data) => report(data);
  }
}

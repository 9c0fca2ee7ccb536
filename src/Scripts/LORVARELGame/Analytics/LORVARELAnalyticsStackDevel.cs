/*
 * Provides a development analytics sink that logs each reported event at debug level. When crunchy
 * parameters are given, it also forwards crunchy events to a crunchy pipeline stage, and it always
 * returns one shared, already successful report. The same file defines a whitelist stage. It
 * passes a named event to its backing stage only if the name is in a whitelist, reading the
 * whitelist value on each report, and it lets unnamed events through unchecked.
 */
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsStackDevel : LORVARELAnalytics {
    readonly ILog log;
    /// <summary>
    /// None when no CrunchyParams were supplied, which turns crunchy forwarding off entirely.
    /// </summary>
    readonly Option<LORVARELAnalyticsPipelineStage<
      ICrunchyEvent, LazyVal<Future<bool>>
    >> customCrunchy;

    public LORVARELAnalyticsStackDevel(Option<CrunchyParams> crunchyParams, ILog log) {
      this.log = log;
      this.customCrunchy = crunchyParams.map(p => LORVARELAnalyticsStack.crunchy(
        p, LORVARELGameAnalytics.DEFAULT_KEEP_ALIVE.some(), log
      ));
    }

    /// <summary>
    /// Shared by every report call. Its lazy future is already completed with true, so callers
    /// never wait on actual delivery.
    /// </summary>
    static readonly LORVARELAnalyticsReport reported = new LORVARELAnalyticsReport(
      F.lazyLift(Future.successful(true))
    );
    
    public LORVARELAnalyticsReport report(IAnalyticsEvent data) {
      if (log.isDebug())
        log.debug("{0}: {1}".F(nameof(LORVARELAnalyticsStackDevel), data));
      // Runs only when a crunchy stage exists and the event implements ICrunchyEvent. The stage's
      // own result is discarded.
      foreach (var stage in customCrunchy) {
        foreach (var ac in F.opt(data as ICrunchyEvent))
          stage.report(ac);
      }
      return reported;
    }
  }

  public static class LORVARELAnalyticsWhitelist {
    /// <summary>
    /// Lets the type arguments be inferred from the backing stage passed in.
    /// </summary>
    public static LORVARELAnalyticsWhitelist<A, R> a<A, R>(LORVARELAnalyticsPipelineStage<A, R> backing, Val<System.Collections.Immutable.ImmutableHashSet<string>> whitelist, ILog log) where A : IAnalyticsEvent
      => new LORVARELAnalyticsWhitelist<A, R>(backing, whitelist, log);
  }

  public class LORVARELAnalyticsWhitelist<A, R>
  : LORVARELAnalyticsPipelineStage<A, Option<R>>, LORVARELAnalyticsPipelineStage<A> where A : IAnalyticsEvent {
    public readonly Val<System.Collections.Immutable.ImmutableHashSet<string>> whitelist;
    public readonly LORVARELAnalyticsPipelineStage<A, R> backing;
    public readonly ILog log;

    /// <summary>
    /// The simple name of the event type parameter, used only in the verbose message for rejected
    /// events.
    /// </summary>
    public readonly string aTypeName;

    public LORVARELAnalyticsWhitelist(
      LORVARELAnalyticsPipelineStage<A, R> backing,
      Val<System.Collections.Immutable.ImmutableHashSet<string>> whitelist,
      ILog log
    ) {
      this.backing = backing;
      this.whitelist = whitelist;
      this.log = log;

      aTypeName = typeof(A).Name;
    }

    /// <summary>
    /// For example, with a whitelist of {"a"}, an event named "b" returns None and never reaches
    /// backing, while "a" returns Some of backing's result. Events that are not
    /// INamedAnalyticsEvent skip the check.
    /// </summary>
    public Option<R> report(A data) {
      foreach (var nData in F.opt(data as INamedAnalyticsEvent)) {
        return isWhitelisted(whitelist.value, nData.eventName)
          ? backing.report(data).some() 
          : Option<R>.None;
      }
      return backing.report(data).some();
    }

    bool isWhitelisted(System.Collections.Generic.ICollection<string> whitelist, string eventName) {
      if (whitelist.Contains(eventName))
        return true;
      else {
        if (log.isVerbose())
          log.verbose("Ignoring analytics event '{0}' because it is not {1} whitelisted.".F(
            eventName, aTypeName
          ));
        return false;
      }
    }

    /// <summary>
    /// The interface form without a result reuses report and drops its Option.
    /// </summary>
    void LORVARELAnalyticsPipelineStage<A>.report(A data) => report(data);
  }
}

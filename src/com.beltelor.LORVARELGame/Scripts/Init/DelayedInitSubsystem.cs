/*
 * Defers starting a part until its source is available: each tryInit reads the source, maps it,
 * reports the outcome to the log and analytics, and completes the future when the mapping gives a
 * value. Only a mapper run is cached, so calls that find no source or hit an exception try again
 * later.
 */
using System;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Init {
  /// A part that is started when its source is there (a config fetched, say): `tryInit` takes the source, maps it to
  /// the part and completes `future`; once the mapping ran it gives its result again without running it twice.
  public class DelayedInitSubsystem<Source, A> : IDelayedInitSubsystem<A> {
    readonly Fn<Option<Source>> source;
    readonly Fn<Source, Option<A>> mapper;
    readonly Promise<A> promise;
    /// <summary>
    /// None means the mapper has not run yet; Some(None) means it ran and returned None, and that
    /// outcome is kept too.
    /// </summary>
    Option<Option<A>> result = Option<Option<A>>.None;

    public Future<A> future { get; }
    public string name { get; }
    public ILog log { get; }
    public LORVARELAnalytics analytics { get; }

    public DelayedInitSubsystem(
      Fn<Option<Source>> source, Fn<Source, Option<A>> mapper, string name, ILog log, LORVARELAnalytics analytics
    ) {
      this.source = source;
      this.mapper = mapper;
      this.name = name;
      this.log = log;
      this.analytics = analytics;
      future = Future<A>.async(out promise);
    }

    public Option<A> tryInit() {
      // Once the mapper has run, its stored result is returned without reading the source or
      // reporting again.
      foreach (var done in result) return done;
      Option<Source> src;
      try { src = source(); }
      catch (Exception e) { return failed(e); }
      // No source is reported on every call that finds none, and nothing is cached.
      if (src.isNone) {
        report(AE_Subsystem.Kind.NoSource);
        return Option<A>.None;
      }
      Option<A> a;
      // A throwing mapper leaves result unset, so the next tryInit runs it again.
      try { a = mapper(src.get); }
      catch (Exception e) { return failed(e); }
      result = a.some();
      // The future is completed only when the mapper returns a value; after a None result it is
      // never completed from here.
      foreach (var value in a) promise.complete(value);
      report(a.isSome ? AE_Subsystem.Kind.Success : AE_Subsystem.Kind.MapperNone);
      return a;
    }

    /// <summary>
    /// Logs the exception with the subsystem name, reports Error, and returns None.
    /// </summary>
    Option<A> failed(Exception e) {
      log.error($"Subsystem {name} failed to initialize", e);
      report(AE_Subsystem.Kind.Error);
      return Option<A>.None;
    }

    void report(AE_Subsystem.Kind kind) {
      if (log.isDebug()) log.debug($"Subsystem {name}: {kind}");
      analytics.report(new AE_Subsystem(name, kind));
    }
  }

  public static class DelayedInitSubsystem {
    public static IDelayedInitSubsystem<A> a<Source, A>(
      Fn<Option<Source>> source, Fn<Source, Option<A>> mapper, string name, ILog log, LORVARELAnalytics analytics
    ) => new DelayedInitSubsystem<Source, A>(source, mapper, name, log, analytics);
  }
}

using System;
using System.Collections;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// A clock: how much of its time has passed since the game started.
  public interface ITimeContext {
    Duration passedSinceStartup { get; }
  }

  /// The clocks of the time scales. Partial: the framework adds its own clocks (realTimeButPauseWhenAdIsShowing).
  public partial class TimeContext : ITimeContext {
    public static readonly ITimeContext
      unscaledTime = new TimeContext(TimeScale.UnscaledTime),
      realTime = new TimeContext(TimeScale.Realtime);

    /// What `orDefault` gives for no time context.
    public static readonly ITimeContext DEFAULT = realTime;

    readonly TimeScale timeScale;

    public TimeContext(TimeScale timeScale) { this.timeScale = timeScale; }

    public Duration passedSinceStartup => Duration.fromSeconds(timeScale.now());
    public override string ToString() => $"{nameof(TimeContext)}({timeScale})";
  }

  public static class ITimeContextExts {
    public static ITimeContext orDefault(this ITimeContext tc) => tc ?? TimeContext.DEFAULT;

    /// Runs `action` once `duration` of this clock has passed, checking every frame; disposing the result cancels it.
    public static Coroutine after(this ITimeContext tc, Duration duration, Action action) =>
      ASync.StartCoroutine(afterEnumerator(tc, duration, action));

    static IEnumerator afterEnumerator(ITimeContext tc, Duration duration, Action action) {
      var end = tc.passedSinceStartup + duration;
      while (tc.passedSinceStartup < end) yield return null;
      action();
    }

    /// Runs `action` every `duration` of this clock, first after one `duration`, while it returns true. `name` tells
    /// what it is for.
    public static Coroutine every(this ITimeContext tc, Duration duration, Fn<bool> action, string name = null) =>
      ASync.StartCoroutine(everyEnumerator(tc, duration, action));

    static IEnumerator everyEnumerator(ITimeContext tc, Duration duration, Fn<bool> action) {
      var next = tc.passedSinceStartup + duration;
      while (true) {
        while (tc.passedSinceStartup < next) yield return null;
        if (!action()) yield break;
        next = next + duration;
      }
    }
  }
}

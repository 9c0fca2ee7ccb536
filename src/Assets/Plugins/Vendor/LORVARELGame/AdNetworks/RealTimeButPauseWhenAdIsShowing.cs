/*
 * Gives a clock that runs with real time since startup but stands still while paused, by
 * subtracting all the time spent paused. One shared instance is exposed through TimeContext, and
 * `setPaused` has to be called on both pause and resume for the count to be right.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Concurrent {
  public partial class TimeContext {
    public static readonly ITimeContext realTimeButPauseWhenAdIsShowing = RealTimeButPauseWhenAdIsShowing.instance;
  }
}

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// Real time that stands still while an ad pauses the application (the ads' `pauseApplication` signal).
  public class RealTimeButPauseWhenAdIsShowing : LORVARELLib.Concurrent.ITimeContext {
    public static readonly RealTimeButPauseWhenAdIsShowing instance = new RealTimeButPauseWhenAdIsShowing();

    Duration pausedTotal = Duration.zero;
    Option<Duration> pausedSince = Option<Duration>.None;

    static Duration realNow => LORVARELLib.Concurrent.TimeContext.realTime.passedSinceStartup;

    public void setPaused(bool paused) {
      // A second pause while already paused keeps the first start, so none of the paused time is
      // lost; a resume without a pause changes nothing.
      if (paused && pausedSince.isNone) pausedSince = realNow.some();
      else if (!paused) foreach (var since in pausedSince) {
        pausedTotal = pausedTotal + (realNow - since);
        pausedSince = Option<Duration>.None;
      }
    }

    /// <summary>
    /// While paused, the reading stays at the moment the pause began. Example: paused at 10 s and
    /// resumed at 15 s gives pausedTotal 5 s, so at a real 20 s it reads 15 s.
    /// </summary>
    public Duration passedSinceStartup => pausedSince.getOrElse(realNow) - pausedTotal;
  }
}

/*
 * A tryInit subsystem that also exposes its Future result, a name, a log and analytics.
 */
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Init {
  public interface IDelayedInitSubsystem<A> : ITryInitSubsystem<A> {
    Future<A> future { get; }
    string name { get; }
    ILog log { get; }
    LORVARELAnalytics analytics { get; }
  }
}

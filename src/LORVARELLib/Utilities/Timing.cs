using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Utilities {
  /// Measures how long named, nested scopes of work take.
  public interface ITiming {
    void openScope(string name);
    void closeScope();
    /// A scope that is closed when disposed.
    IDisposable frameScope(string name);
  }

  public class TimingNoOp : ITiming {
    public static readonly ITiming instance = new TimingNoOp();
    TimingNoOp() {}

    public void openScope(string name) {}
    public void closeScope() {}
    public IDisposable frameScope(string name) => F.emptyDisposable;
  }

  public static class ITimingExts {
    /// The timing itself when `log` logs at `level`, else one that does nothing.
    public static ITiming ifLogLevel(this ITiming timing, Log.Level level, ILog log) =>
      log.willLog(level) ? timing : TimingNoOp.instance;
  }
}

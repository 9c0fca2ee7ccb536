using System;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELLib.Logger.Reporting {
  public static class ErrorReporter {
    /// What an error report says about the app.
    public struct AppInfo {
      public readonly string bundleIdentifier, bundleVersion, productName;

      public AppInfo(string bundleIdentifier, string bundleVersion, string productName) {
        this.bundleIdentifier = bundleIdentifier;
        this.bundleVersion = bundleVersion;
        this.productName = productName;
      }

      public override string ToString() => $"{nameof(AppInfo)}({bundleIdentifier}, {bundleVersion}, {productName})";
    }

    public delegate void OnError(Log.Level level, LogEntry entry);

    /// Hands every entry of the default logger at `maxLevel` or worse that asks to be reported to `onError`,
    /// until `tracker` is disposed.
    public static void registerDefault(OnError onError, IDisposableTracker tracker, Log.Level maxLevel) {
      var logger = Log.@default as LogBase;
      if (logger == null) return;
      Act<Log.Level, LogEntry> handler = (level, entry) => {
        if (level <= maxLevel && entry.reportToErrorTracking) onError(level, entry);
      };
      logger.logged += handler;
      tracker.track(new Subscription(() => logger.logged -= handler));
    }
  }
}

using System;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELLib.Threads {
  /// <summary>
  /// Delegates to ASync.OnMainThread, so timing and order are whatever that gives.
  /// </summary>
  public static class OnMainThread {
    /// Runs `action` on the main thread: at once if called there, else on the next frame.
    public static void run(Action action) => ASync.OnMainThread(action);
  }
}

using System;

namespace com.beltelor.LORVARELLib.dispose {
  /// For subscriptions that live as long as the game: tracks nothing, so nothing it is given is ever disposed.
  public class NeverDisposeDisposableTracker : IDisposableTracker {
    public static readonly NeverDisposeDisposableTracker instance = new NeverDisposeDisposableTracker();

    NeverDisposeDisposableTracker() {}

    public void track(IDisposable a) {}
    public void Dispose() {}
  }
}

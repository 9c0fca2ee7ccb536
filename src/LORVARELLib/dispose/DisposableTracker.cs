/*
 * Collects disposables to dispose together, plus helpers that run code and then dispose.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.dispose {
  public interface IDisposableTracker : IDisposable {
    void track(IDisposable a);
  }

  /// Disposes everything it tracks when it is disposed.
  public class DisposableTracker : IDisposableTracker, IDisposable {
    readonly List<IDisposable> list = new List<IDisposable>();

    public void track(IDisposable a) => list.Add(a);

    public void Dispose() {
      // The list is emptied before disposing, so nested Dispose calls find nothing left and
      // anything tracked during disposal waits for the next one.
      var copy = list.ToArray();
      list.Clear();
      foreach (var a in copy) a.Dispose();
    }
  }

  public static class DisposableExts {
    /// Runs `f`, then disposes.
    public static A use<A>(this IDisposable d, Fn<A> f) {
      using (d) return f();
    }

    public static void use(this IDisposable d, Action f) {
      using (d) f();
    }
  }
}

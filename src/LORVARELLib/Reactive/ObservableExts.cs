using System;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Reactive {
  public static class ObservableExts {
    /// Subscribes until `go` is destroyed.
    public static ISubscription subscribe<A>(this IObservable<A> o, GameObject go, Act<A> onEvent) =>
      o.subscribe(go.EnsureComponent<GameObjectDisposableTracker>().tracker, onEvent);
  }

  /// Disposes what it tracks when its game object is destroyed.
  public class GameObjectDisposableTracker : MonoBehaviour {
    public readonly DisposableTracker tracker = new DisposableTracker();
    void OnDestroy() => tracker.Dispose();
  }
}

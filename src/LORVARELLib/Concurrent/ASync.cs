using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// Runs code later on the main thread, through coroutines.
  public static class ASync {
    static ASyncHelperBehaviour _behaviour;
    /// The thread that made the helper behaviour: the one that runs the frame loop.
    static Thread mainThread;
    internal static readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

    /// A behaviour that lives through scene changes, for coroutines that have no owner.
    static ASyncHelperBehaviour behaviour { get {
      if (!_behaviour) {
        var go = new GameObject("ASync helper");
        UnityEngine.Object.DontDestroyOnLoad(go);
        _behaviour = go.AddComponent<ASyncHelperBehaviour>();
        mainThread = Thread.CurrentThread;
      }
      return _behaviour;
    } }

    public static Coroutine StartCoroutine(IEnumerator coroutine) => new Coroutine(behaviour, coroutine);

    /// Runs `action` at once on the main thread; from another thread (SDK callbacks), queues it for the next frame.
    public static void OnMainThread(Action action) {
      if (mainThread == null) { var _ = behaviour; } // nothing has made the helper yet: make it, to run the queue
      if (Thread.CurrentThread == mainThread) action();
      else mainThreadActions.Enqueue(action);
    }

    public static Coroutine NextFrame(Action action) => StartCoroutine(nextFrameEnumerator(action));

    static IEnumerator nextFrameEnumerator(Action action) {
      yield return null;
      action();
    }

    /// Runs `f` every `seconds` of game time, first after `seconds`, while it returns true.
    public static Coroutine EveryXSeconds(float seconds, Fn<bool> f) => StartCoroutine(everyXSecondsEnumerator(seconds, f));

    static IEnumerator everyXSecondsEnumerator(float seconds, Fn<bool> f) {
      do yield return new WaitForSeconds(seconds); while (f());
    }

    static ISubscription start(MonoBehaviour owner, IEnumerator coroutine) {
      var b = owner ? owner : behaviour;
      var c = b.StartCoroutine(coroutine);
      return new Subscription(() => { if (b) b.StopCoroutine(c); });
    }

    /// Runs `action` after `seconds` of `timeScale` time, unless `behaviour` is gone or the result is disposed.
    public static IDisposable WithDelay(
      float seconds, Action action, MonoBehaviour behaviour = null, TimeScale timeScale = TimeScale.Unity
    ) => start(behaviour, withDelayEnumerator(seconds, action, timeScale));

    static IEnumerator withDelayEnumerator(float seconds, Action action, TimeScale timeScale) {
      var end = timeScale.now() + seconds;
      while (timeScale.now() < end) yield return null;
      action();
    }

    /// Runs `action` after `seconds` of FixedUpdate steps on `go`; the result cancels it.
    public static Action WithDelayFixedUpdate(GameObject go, float seconds, Action action) {
      var helper = go.EnsureComponent<ASyncHelperBehaviour>();
      var left = seconds;
      Fn<bool> step = null;
      step = () => {
        left -= Time.fixedDeltaTime;
        if (left > 0) return true;
        action();
        return false;
      };
      helper.fixedUpdates.Add(step);
      return () => helper.fixedUpdates.Remove(step);
    }

    /// Runs `f` every frame, from the next one, while it returns true.
    public static IDisposable EveryFrame(MonoBehaviour behaviour, Fn<bool> f) => start(behaviour, everyFrameEnumerator(f));
    public static IDisposable EveryFrame(Fn<bool> f) => EveryFrame(null, f);

    static IEnumerator everyFrameEnumerator(Fn<bool> f) {
      while (true) {
        yield return null;
        if (!f()) yield break;
      }
    }
  }

  public class ASyncHelperBehaviour : MonoBehaviour {
    internal readonly System.Collections.Generic.List<Fn<bool>> fixedUpdates = new System.Collections.Generic.List<Fn<bool>>();

    void Update() {
      while (ASync.mainThreadActions.TryDequeue(out var action)) action();
    }

    void FixedUpdate() {
      foreach (var f in fixedUpdates.ToArray())
        if (!f()) fixedUpdates.Remove(f);
    }
  }
}

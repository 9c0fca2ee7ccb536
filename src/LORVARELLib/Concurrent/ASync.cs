using System;
using System.Collections;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// Runs code later on the main thread, through coroutines.
  public static class ASync {
    static ASyncHelperBehaviour _behaviour;

    /// A behaviour that lives through scene changes, for coroutines that have no owner.
    static ASyncHelperBehaviour behaviour { get {
      if (!_behaviour) {
        var go = new GameObject("ASync helper");
        UnityEngine.Object.DontDestroyOnLoad(go);
        _behaviour = go.AddComponent<ASyncHelperBehaviour>();
      }
      return _behaviour;
    } }

    public static Coroutine StartCoroutine(IEnumerator coroutine) => behaviour.StartCoroutine(coroutine);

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

    void FixedUpdate() {
      foreach (var f in fixedUpdates.ToArray())
        if (!f()) fixedUpdates.Remove(f);
    }
  }
}

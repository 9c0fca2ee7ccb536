using System;
using System.Collections;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// A running Unity coroutine that can be stopped; disposing it stops it.
  public class Coroutine : IDisposable {
    readonly MonoBehaviour behaviour;
    readonly UnityEngine.Coroutine coroutine;
    bool stopped, ended;

    public Coroutine(MonoBehaviour behaviour, IEnumerator enumerator) {
      this.behaviour = behaviour;
      coroutine = behaviour.StartCoroutine(tracked(enumerator));
    }

    IEnumerator tracked(IEnumerator enumerator) {
      while (enumerator.MoveNext()) yield return enumerator.Current;
      ended = true;
    }

    /// Whether it ran to its end or was stopped.
    public bool finished => stopped || ended || !behaviour;

    public void stop() {
      if (stopped) return;
      stopped = true;
      if (behaviour) behaviour.StopCoroutine(coroutine);
    }

    public void Dispose() => stop();
  }
}

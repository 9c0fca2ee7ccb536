/*
 * Invokes the listeners of the UnityEvent wired in the inspector when fired, and does nothing if
 * that event is null.
 */
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventToUnityEvent : CodeEvent {
    [SerializeField]
    private UnityEvent unityEvent;

    public override void onEvent() {
      if (unityEvent != null) unityEvent.Invoke();
    }
  }
}

/*
 * Runs the assigned runnable's events by calling its runEvents when this event fires.
 */
using Assets.modules.code_events.Triggers;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventRunRunnable : CodeEvent {
    [SerializeField, NotNull]
    private UnityEventRunnable runnable;

    public override void onEvent() { runnable.runEvents(); }
  }
}

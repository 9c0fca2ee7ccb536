/*
 * Runs its nested code events when the component is destroyed. Invoking it as a code event does
 * nothing.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  class OnDestroyEvent : CodeEvent, IMB_OnDestroy {
    [SerializeField, CreateDerived, NotNull]
    CodeEvent[] codeEvents = empty;
    /// <summary>
    /// The null-conditional call skips the invoke if the array was never assigned.
    /// </summary>
    public void OnDestroy() { codeEvents?.invoke(); }
    public override void onEvent() {}
  }
}

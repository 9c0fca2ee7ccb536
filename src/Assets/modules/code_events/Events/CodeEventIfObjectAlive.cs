/*
 * Fires child events only while the checked Unity object still exists; an unassigned or destroyed
 * object makes firing do nothing.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventIfObjectAlive : CodeEvent {
    [SerializeField, NotNull]
    private CodeEvent[] codeEvents = CodeEvent.empty;

    [SerializeField]
    private Object objectToCheck;

    public override void onEvent() {
      if (objectToCheck) codeEvents.invoke();
    }
  }
}

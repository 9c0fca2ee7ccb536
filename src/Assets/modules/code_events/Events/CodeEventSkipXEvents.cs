/*
 * Ignores the first skipEvents firings, then runs its child events on every firing after that.
 * With 1, the second firing is the first to run them.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  class CodeEventSkipXEvents : CodeEvent {
    [SerializeField, NotNull, CreateDerived]
    private CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField]
    private int skipEvents = 1;
    private int count = 0;

    public override void onEvent() {
      if (count < skipEvents) count += 1;
      else codeEvents.invoke();
    }
  }
}

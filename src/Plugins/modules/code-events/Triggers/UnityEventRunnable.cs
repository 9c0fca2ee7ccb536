/*
 * Exposes runEvents so the configured code events can be run by a call from elsewhere, such as an
 * inspector-wired event.
 */
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using UnityEngine;
using static Assets.modules.code_events.Events.CodeEventExts;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventRunnable : MonoBehaviour {
    [SerializeField, NotNull, AdvancedInspector.CreateDerived] CodeEvent[] codeEvents = CodeEvent.empty;

    public void runEvents() => codeEvents.invoke();
  }
}

/*
 * Fires child events only when all, or any, of the listed Unity objects still exist, depending on
 * the chosen mode.
 */
using System.Linq;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventIfObjectsAlive : CodeEvent {
    private enum Mode : byte { All, Any }

    [SerializeField]
    private Mode mode = Mode.All;

    [SerializeField, NotNull]
    private CodeEvent[] codeEvents = CodeEvent.empty;

    [SerializeField]
    private Object[] objectsToCheck;

    public override void onEvent() {
      if (codeEvents.isSet() && check()) codeEvents.invoke();
    }

    /// <summary>
    /// Unset or destroyed entries count as false. With an empty list, All gives true and Any gives
    /// false.
    /// </summary>
    private bool check() {
      switch (mode) {
        case Mode.All:
          return objectsToCheck.All(o => o);
        case Mode.Any:
          return objectsToCheck.Any(o => o);
        default:
          return false;
      }
    }
  }
}

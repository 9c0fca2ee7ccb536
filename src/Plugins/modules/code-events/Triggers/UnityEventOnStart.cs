/*
 * In Start, runs the configured code events and then the UnityEvent, or logs a warning naming the
 * game object when neither is set.
 */
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using static Assets.modules.code_events.Events.CodeEventExts;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventOnStart : MonoBehaviour, IMB_Start {
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvent = CodeEvent.empty;
    [SerializeField, FormerlySerializedAs("runOnStart")] UnityEvent unityEvent;

    public void Start() {
      if (unityEvent == null && !codeEvent.isSet()) {
        // The isWarn check skips building the interpolated message when warnings are not logged.
        if (Log.d.isWarn())
          Log.d.warn($"{nameof(UnityEventOnStart)} events are not set on game object '{name}'!");
      } else {
        codeEvent.invoke();
        // ReSharper disable once PossibleNullReferenceException
        unityEvent?.Invoke();
      }
    }
  }
}

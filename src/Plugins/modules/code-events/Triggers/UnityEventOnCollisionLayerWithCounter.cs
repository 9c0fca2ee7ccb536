/*
 * Counts 2D collisions with objects whose layer is in layerMask and, when the count started from
 * counter reaches zero, fires the code events, the collision-object events and the UnityEvent
 * once; later collisions are ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using static Assets.modules.code_events.Events.CodeEventExts;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventOnCollisionLayerWithCounter : MonoBehaviour, IMB_OnCollisionEnter2D {
    [SerializeField] LayerMask layerMask;
    [SerializeField] int counter = 1;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;
    [SerializeField, FormerlySerializedAs("onCollision")] UnityEvent unityEvent;

    bool triggered = false;

    public void OnCollisionEnter2D(Collision2D collision) {
      if (!enabled) return;
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (triggered) return;

      var g = collision.gameObject;
      var layer = g.layer;

      if ((1 << layer & layerMask) == 0) return;

      // Only matching collisions decrement; with counter 3 the third one fires. A starting value
      // of 0 or less goes negative and never equals 0, so nothing fires.
      counter--;

      if (counter == 0) {
        triggered = true;
        codeEvents.invoke();
        codeEventCollision.invoke(collision.gameObject);
        // ReSharper disable once PossibleNullReferenceException
        unityEvent?.Invoke();
      }
    }
  }
}

/*
 * On each 2D collision, fires the code events, the collision-object events with the other game
 * object, and the UnityEvent, when the other object's layer is in layerMask; with onlyOnce only
 * the first matching collision fires.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using static Assets.modules.code_events.Events.CodeEventExts;
using Debug = UnityEngine.Debug;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventOnCollisionLayer : MonoBehaviour, IMB_OnCollisionEnter2D {
    [SerializeField] LayerMask layerMask;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvent = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;
    [SerializeField, FormerlySerializedAs("onCollision")] UnityEvent unityEvent;

    bool triggered = false;

    public void OnCollisionEnter2D(Collision2D collision) {
      if (!enabled) return;
      // Returns before the layer test and before triggered is set, so an unconfigured component
      // never uses up its single firing.
      if (unityEvent == null && !codeEvent.isSet()) return;
      if (onlyOnce && triggered) return;

      var g = collision.gameObject;
      var layer = g.layer;

      // Shift binds tighter than &: an object on layer 8 gives 256, which passes only if bit 8 is
      // set in the mask.
      if ((1 << layer & layerMask) == 0) return;

      triggered = true;
      codeEvent.invoke();
      codeEventCollision.invoke(collision.gameObject);
      // ReSharper disable once PossibleNullReferenceException
      unityEvent?.Invoke();
    }
  }
}

/*
 * Two trigger components fire the same outputs, code events, collision-object events with the
 * other game object and a UnityEvent, when a 2D trigger is entered: one filters the entering
 * object by layer mask through a reusable base, the other by tag. Both do nothing when no
 * UnityEvent or code event is set, and with onlyOnce they fire only for the first match.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using static Assets.modules.code_events.Events.CodeEventExts;

namespace Assets.modules.code_events.Triggers {
  public abstract class UnityEventOnTriggerLayerBase : MonoBehaviour {
    [SerializeField] LayerMask layerMask;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;
    [SerializeField, FormerlySerializedAs("onTrigger")] UnityEvent unityEvent;

    bool triggered;

    protected void triggerEvent(Collider2D collision) {
      if (!enabled) return;
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (onlyOnce && triggered) return;

      var g = collision.gameObject;
      var layer = g.layer;

      // The object's layer becomes a one-bit mask: layer 3 gives 8, which is then tested against
      // layerMask.
      if ((1 << layer & layerMask) == 0) return;

      triggered = true;
      codeEvents.invoke();
      codeEventCollision.invoke(collision.gameObject);

      // ReSharper disable once PossibleNullReferenceException
      unityEvent?.Invoke();
    }
  }

  public class UnityEventOnTriggerEnterLayer : UnityEventOnTriggerLayerBase, IMB_OnTriggerEnter2D {
    public void OnTriggerEnter2D(Collider2D collision) => triggerEvent(collision);
  }

  [AdvancedInspector]
  public class UnityEventOnTriggerTag : MonoBehaviour {
    [SerializeField] bool onlyOnce = true;
    [SerializeField, TextField(TextFieldType.Tag)]
    string tag;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;
    [SerializeField, FormerlySerializedAs("onTrigger")] UnityEvent unityEvent;

    bool triggered;

    /// <summary>
    /// Private, so Unity reaches it by its message name.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (onlyOnce && triggered) return;

      // CompareTag checks the entering collider's tag against this class's serialized tag field.
      if (!collision.CompareTag(tag)) return;

      triggered = true;
      codeEvents.invoke();
      codeEventCollision.invoke(collision.gameObject);

      // ReSharper disable once PossibleNullReferenceException
      unityEvent?.Invoke();
    }
  }
}

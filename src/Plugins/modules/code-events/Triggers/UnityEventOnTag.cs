/*
 * A shared base fires its code events, plus the game-object events with the other object, when a
 * 2D collision or trigger involves a collider whose tag equals the configured tag; four subclasses
 * route collision enter and exit and trigger enter and exit into that one method. With onlyOnce
 * only the first match fires.
 */
using UnityEngine;
using UnityEngine.Serialization;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using static Assets.modules.code_events.Events.CodeEventExts;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.modules.code_events.Triggers {
  public abstract class UnityEventOnTagBase : MonoBehaviour {
    [SerializeField] bool onlyOnce = true;
    /// <summary>
    /// This public field hides the inherited Component.tag, so inside this class tag reads the
    /// configured value rather than this object's own tag.
    /// </summary>
    [TextField(TextFieldType.Tag)] public string tag;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] codeEventsGO = CodeEventGameObject.empty;

    bool triggered;

    protected void triggerEvent(Collider2D collision) {
      if (!enabled) return;
      if (onlyOnce && triggered) return;

      if (!collision.CompareTag(tag)) return;

      triggered = true;
      codeEvents.invoke();
      codeEventsGO.invoke(collision.gameObject);
    }
  }

  public class UnityEventOnTagCollisionEnter : UnityEventOnTagBase, IMB_OnCollisionEnter2D {
    /// <summary>
    /// Collision2D.collider is the other object's collider, so the tag test is made against the
    /// object that was hit.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D collision) => triggerEvent(collision.collider);
  }

  public class UnityEventOnTagCollisionExit : UnityEventOnTagBase, IMB_OnCollisionExit2D {
    public void OnCollisionExit2D(Collision2D collision) => triggerEvent(collision.collider);
  }

  public class UnityEventOnTagTriggerEnter : UnityEventOnTagBase, IMB_OnTriggerEnter2D {
    public void OnTriggerEnter2D(Collider2D collision) => triggerEvent(collision);
  }

  public class UnityEventOnTagTriggerExit : UnityEventOnTagBase, IMB_OnTriggerExit2D {
    public void OnTriggerExit2D(Collider2D collision) => triggerEvent(collision);
  }
}

/*
 * Sets the assigned Collider2D's enabled flag to the stored value when the event fires.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableCollider2D : CodeEvent {
    public Collider2D Collider = null;
    public bool Enable = false;

    public override void onEvent() {
      Collider.enabled = Enable;
    }
  }
}

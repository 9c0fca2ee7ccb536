/*
 * Sets the assigned 3D Collider's enabled flag to the stored value when the event fires.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableCollider : CodeEvent {
      public Collider Collider = null;
      public bool Enable = false;
     
     public override void onEvent() {
      this.Collider.enabled = this.Enable;
    }
    
  }
}

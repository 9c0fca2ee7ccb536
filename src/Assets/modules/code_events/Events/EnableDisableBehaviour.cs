/*
 * Sets the assigned Behaviour's enabled flag to the stored value when fired.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableBehaviour : CodeEvent {
    
    public Behaviour Behaviour;
    
    public bool Enabled;

    public override void onEvent() {
      this.Behaviour.enabled = this.Enabled;
    }
  }
}

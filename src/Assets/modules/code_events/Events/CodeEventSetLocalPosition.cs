/*
 * Moves the target transform to the stored position, relative to its parent, when the event fires.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventSetLocalPosition : CodeEvent {
    [SerializeField]
    private Transform target;
    [SerializeField]
    private Vector3 localPosition;

    public override void onEvent() {
      target.localPosition = this.localPosition;
    }
  }
}

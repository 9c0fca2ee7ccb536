/*
 * Cancels the target body's current velocity and pushes it again with a configurable force along
 * the direction it was moving.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class MomentumForceToRigidbody2D : CodeEvent {
    [SerializeField, JetBrains.Annotations.NotNull, Help(HelpType.Info, "Gives force to Target Body in direction it is going")]
    Rigidbody2D targetBody;

    [SerializeField]
    ForceMode2D mode = ForceMode2D.Force;
    [SerializeField]
    float force;

    public override void onEvent() {
      // The direction has to be captured before the velocity is zeroed. A stationary body gives a
      // zero direction, so no force is applied.
      var momentumVector = targetBody.velocity.normalized;
      targetBody.velocity = Vector2.zero;
      targetBody.AddForce(momentumVector * force, mode);
    }
  }
}

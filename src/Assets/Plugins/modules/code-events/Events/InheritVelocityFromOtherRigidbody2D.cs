/*
 * Adds one body's current velocity onto another's; it does not replace it, so each invocation adds
 * the source velocity again.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  class InheritVelocityFromOtherRigidbody2D : CodeEvent {
    [SerializeField, NotNull]
    Rigidbody2D bodyToInheritFrom;
    [SerializeField, NotNull]
    Rigidbody2D bodyToInheritFor;

    public override void onEvent() {
      bodyToInheritFor.velocity += bodyToInheritFrom.velocity;
    }
  }
}

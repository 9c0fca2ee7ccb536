/*
 * Overwrites the body's velocity with the fixed configured value.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public class SetBodyVelocity : CodeEvent {
    [SerializeField, NotNull] Rigidbody2D body;
    [SerializeField] Vector2 velocity;
    public override void onEvent() => body.velocity = velocity;
  }
}

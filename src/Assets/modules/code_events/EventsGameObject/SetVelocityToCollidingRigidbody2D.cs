/*
 * Sets the velocity of the given GameObject's Rigidbody2D to the stored vector, and does nothing
 * when it has no such body.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.modules.code_events.EventsGameObject {
  public class SetVelocityToCollidingRigidbody2D : CodeEventGameObject {
    [SerializeField]
    private Vector2 velocity;

    public override void onEvent(GameObject go) {
      Rigidbody2D rb;
      if (go.GetComponentOption<Rigidbody2D>().valueOut(out rb)) {
        rb.velocity = this.velocity;
      }
    }
  }
}

/*
 * Moves toward the target at a speed that grows linearly with elapsed time. Initial 2 and
 * acceleration 1 give 5 units per second after 3 seconds.
 */
using UnityEngine;

namespace Assets.modules.code_events.MoveTowards {
  public class MoveTowardsAccelerated : MoveTowardsBase {
    [SerializeField]
    private float initialSpeed;

    [SerializeField]
    private float acceleration;

    protected override void run(float deltaTime, float elapsedTime) {
      var speed = this.initialSpeed + (this.acceleration * elapsedTime);
      var moveSpeed = speed * deltaTime;
      t.position = Vector3.MoveTowards(t.position, target.position, moveSpeed);
    }
  }
}

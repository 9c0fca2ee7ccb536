/*
 * Eases toward the target so it arrives as the set time runs out. Each frame closes a share of the
 * remaining gap, equal to the frame delta divided by the time left.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.modules.code_events.MoveTowards {
  public class MoveTowardsTimed : MoveTowardsBase, IMB_OnValidate {
    [SerializeField]
    private float time = 1.0f;

    protected override void run(float deltaTime, float elapsedTime) {
      var timeLeft = this.time - elapsedTime;
      // With 0.5 s left, a 0.1 s frame closes a fifth of the gap; once time is up the factor is 1
      // and it snaps to the target.
      t.position = Vector3.Lerp(t.position, target.position, timeLeft > 0 ? deltaTime / timeLeft : 1);
    }

    /// <summary>
    /// Declared new, so it calls the base version to keep offset clamped as well.
    /// </summary>
    public new void OnValidate() {
      base.OnValidate();
      if (time < 0) time = 0;
    }
  }
}

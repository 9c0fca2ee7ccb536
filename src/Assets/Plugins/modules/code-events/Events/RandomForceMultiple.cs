/*
 * Applies a separately drawn random force to each listed body.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events
{
  [AddComponentMenu("")]
  class RandomForceMultiple : RandomForceBase  {
    [SerializeField, NotNull]
    Rigidbody2D[] forceToApply;

    protected override void applyForce() {
      foreach(Rigidbody2D body in forceToApply)
        body.AddForce(randomForceToBody());
    }
  }
}

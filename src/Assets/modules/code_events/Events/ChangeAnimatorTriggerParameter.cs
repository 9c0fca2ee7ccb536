/*
 * Fires an Animator trigger parameter when the event runs; through the base class, the inspector
 * offers only trigger parameters.
 */
using UnityEngine;
using AnimatorControllerParameterType = UnityEngine.AnimatorControllerParameterType;

namespace Assets.modules.code_events.Events {
  public class ChangeAnimatorTriggerParameter : ChangeAnimatorParameterBase {
    public override void onEvent() { animator.SetTrigger(parameterName); }
    protected override AnimatorControllerParameterType type { get { return AnimatorControllerParameterType.Trigger; } }
  }
}

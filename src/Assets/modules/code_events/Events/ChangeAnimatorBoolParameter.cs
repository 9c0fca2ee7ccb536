/*
 * Sets an Animator bool parameter to the stored value when fired; the base class limits the
 * inspector's name choices to bool parameters.
 */
using AdvancedInspector;
using UnityEngine;
using AnimatorControllerParameterType = UnityEngine.AnimatorControllerParameterType;

namespace Assets.modules.code_events.Events {
  public class ChangeAnimatorBoolParameter : ChangeAnimatorParameterBase {
    [SerializeField]
    private bool value;
    public override void onEvent() { animator.SetBool(parameterName, this.value); }
    protected override AnimatorControllerParameterType type { get { return AnimatorControllerParameterType.Bool; } }
  }
}

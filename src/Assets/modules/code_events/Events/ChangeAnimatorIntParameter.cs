/*
 * Sets an Animator integer parameter when fired, either replacing it with the stored value or, in
 * relative mode, adding the value to the current one.
 */
using AdvancedInspector;
using UnityEngine;
using AnimatorControllerParameterType = UnityEngine.AnimatorControllerParameterType;

namespace Assets.modules.code_events.Events {
  public class ChangeAnimatorIntParameter : ChangeAnimatorParameterBase {
    [SerializeField]
    private int value;
    [SerializeField]
    private bool isRelative;
    public override void onEvent() {
      // Relative example: current 3 and value -1 give 2; absolute mode ignores the current value.
      animator.SetInteger(parameterName, isRelative ? animator.GetInteger(parameterName) + value : value);
    }
    protected override AnimatorControllerParameterType type { get { return AnimatorControllerParameterType.Int; } }
  }
}

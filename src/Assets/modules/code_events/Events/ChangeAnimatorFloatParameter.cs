/*
 * Sets an Animator float parameter when fired, either replacing it with the stored value or, in
 * relative mode, adding the value to the current one.
 */
using AdvancedInspector;
using UnityEngine;
using AnimatorControllerParameterType = UnityEngine.AnimatorControllerParameterType;

namespace Assets.modules.code_events.Events {
  public class ChangeAnimatorFloatParameter : ChangeAnimatorParameterBase {
    [SerializeField]
    private float value;
    [SerializeField]
    private bool isRelative;
    public override void onEvent() {
      // Relative example: current 2.5 and value 0.5 give 3.0.
      animator.SetFloat(parameterName, isRelative ? animator.GetFloat(parameterName) + value : value);
    }
    protected override AnimatorControllerParameterType type { get { return AnimatorControllerParameterType.Float; } }
  }
}
